/*
 * Keeps a registry of every open presentation player (regular slide players, PPT and website
 * players, and remote-meeting players) in a dictionary of ClmPlayerInfo entries, and keeps those
 * players in step with app-wide events from the Prism event aggregator. Launch requests go through
 * LaunchClmPlayer, which either reuses a registered entry or builds a new player and registers it;
 * close events tear the player down and drop the entry once no player slot is left. When the media
 * library reloads presentations, each open player is compared with the fresh version and blurred
 * on the first difference. Call-mode, preview-mode and Zoom sharing events are passed on to each
 * entry's key message trackers. The state shared by all of this is the opened-presentation map,
 * the last loaded presentation list and the pending remote player.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ClmPlayer;
using ClmPlayer.Controllers;
using ClmPlayer.Metadata;
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using ClmPlayerPPT;
using CommonServiceLocator;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Prism.Events;
using ReactiveUI;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.MarkdownTextBlock;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.WindowsFunctions;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Wrappers.ZoomSdk;
using MelneDor.HostApp.Applications.Controllers;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Presentation.Views;
using MelneDor.HostApp.Utils;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SDKSharingStatus = ZOOM_SDK_WRAP.SharingStatus;
using ConstantsClm = ClmPlayer.Metadata.ConstantsClm;

namespace MelneDor.HostApp.Applications.Services
{
    /// <summary>
    /// Derives from ReactiveObject so IsEditModePending can raise change notifications. The class
    /// serves both the host-specific and the common player service interfaces over the same
    /// registry.
    /// </summary>
    public class ClmPlayerService : ReactiveObject, IClmPlayerService, IClmPlayerServiceCommon
    {
        /// <summary>
        /// Holds the entry for a remote player from the moment LaunchRemoteClmPlayer starts it
        /// until RemoteClmPlayerOpenedEvent arrives for the same presentation id. Only then is it
        /// moved into _openedPresentations. If the remote player closes first, OnClmPlayerClosed
        /// discards it without ever registering it.
        /// </summary>
        protected ClmPlayerInfo _pendingRemoteClmPlayerInfo;
        /// <summary>
        /// Open players, normally keyed by pres.PresId at the time they were added;
        /// OnPresentationSaved can re-key an entry. One entry can hold several player kinds at once
        /// (container page, PPT, website, remote), and it is removed on close only when IsEmpty
        /// reports that every slot is cleared. Lookups also scan values, so callers should use
        /// GetOpenedClmPlayerInfo rather than the indexer.
        /// </summary>
        protected Dictionary<string, ClmPlayerInfo> _openedPresentations = new Dictionary<string, ClmPlayerInfo>();
        /// <summary>
        /// Presentation list from the latest PresentationsLoadedEvent, or the list passed to the
        /// latest new launch. FindCurrentVersion, sub-presentation resolution and the Prepare
        /// callbacks read it. It is null until one of those arrives, and again after Reset.
        /// </summary>
        protected IEnumerable<IMediaLibraryClmPresentationViewModel> _allPresentations;
        /// <summary>
        /// Key messages from the latest load. The shared-resource ones are passed to players when
        /// the list is reloaded, and the whole list is reused when a presentation is relaunched
        /// after a reload request.
        /// </summary>
        private IList<LogicalKeyMessage> _sharedSourceKeyMessages;
        private IZoomSdkWrapper _zoomSdkWrapper;
        private ILogWrapper _logger;
        private IMessageService _messageService;
        private SessionContextProvider _SessionContextProvider;
        private IDataBaseService _dataBaseService;
        private IDataBaseUtils _databaseUtils;
        private IMediaTypeUtils _mediaTypeUtils;
        private IShowMessage _messageBox;
        private readonly IUsageDataUtils _usageDataUtils;
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICallReportService _callReportService;
        /// <summary>
        /// Cached result of the database probe in IsSharedResourcesEnabled. Null means not checked
        /// yet. Once set it is never recomputed, not even by Reset.
        /// </summary>
        private bool? _isSharedResourcesEnabled;
        /// <summary>
        /// Lazily resolved by the MediaLibraryWindow property; cleanUp sets it back to null so the
        /// next access looks the window up again.
        /// </summary>
        private WindowBase _mediaLibraryWindow;
        /// <summary>
        /// Id of the presentation currently shared in Zoom, resolved from the shared window handle.
        /// It is cleared when sharing ends and kept while sharing is paused, so a resume can
        /// restore it.
        /// </summary>
        private string _zoomSharedPresentationId;
        /// <summary>
        /// Last Zoom sharing state seen from the SDK events. IsSharing needs both this state and
        /// the id above.
        /// </summary>
        private SharingStatus _zoomSharingStatus = SharingStatus.NotSharing;
        /// <summary>
        /// Backing field written only through LastNonFullScreenWindowState, whose setter filters
        /// out FullScreen.
        /// </summary>
        private ClmPlayerWindowState _lastNonFullScreenWindowState;


        /// <summary>
        /// Stores the dependencies and subscribes a handler to each app event this service reacts
        /// to. The handlers reach the map and the presentation list, so the map field initializer
        /// has already run by the time any event can be delivered.
        /// </summary>
        public ClmPlayerService(ILocalizationService localizationService, IMessageService messageService, ILogWrapper logger,
            SessionContextProvider sessionContextProvider, IZoomSdkWrapper zoomSdkWrapper, IUsageDataUtils usageDataUtils,
            ISettingsService settingsService, IMediaTypeUtils mediaTypeUtils, IShowMessage messageBox, IDataBaseService dataBaseService, IDataBaseUtils databaseUtils, IEventAggregator eventAggregator)
        {
            _messageService = messageService;
            _SessionContextProvider = sessionContextProvider;
            _zoomSdkWrapper = zoomSdkWrapper;
            _logger = logger;
            _usageDataUtils = usageDataUtils;
            _settingsService = settingsService;
            _dataBaseService = dataBaseService;
            _databaseUtils = databaseUtils;
            _mediaTypeUtils = mediaTypeUtils;
            _messageBox = messageBox;
            _eventAggregator = eventAggregator;
            // Resolved through the service locator rather than injected, so ICallReportService
            // must already be registered when this service is built.
            _callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
            _eventAggregator.GetEvent<CallModeStartedEvent>().Subscribe(OnCallModeStarted);
            _eventAggregator.GetEvent<CallModeEndedEvent>().Subscribe(OnCallModeEnded);
            _eventAggregator.GetEvent<PreviewModeEndedEvent>().Subscribe(OnPreviewModeEnded);
            _eventAggregator.GetEvent<ZoomSharingStartedEvent>().Subscribe(OnZoomSharingStartedRequest);
            _eventAggregator.GetEvent<ZoomSharingStatusChangedEvent>().Subscribe(ZoomSharingStatusChangedRequest);
            _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Subscribe(OnClmPlayerPresentStateChanged);
            _eventAggregator.GetEvent<PresentationsLoadedEvent>().Subscribe(OnPresentationsLoadedEvent);
            _eventAggregator.GetEvent<PresentationSavedEvent>().Subscribe(OnPresentationSaved);
            _eventAggregator.GetEvent<ReloadPresentationEvent>().Subscribe(OnReloadPresentationEvent);
            _eventAggregator.GetEvent<DownloadFinishedEvent>().Subscribe(OnDownloadFinishedEvent);
            _eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Subscribe(OnClmPlayerClosed);
            _eventAggregator.GetEvent<RemoteClmPlayerOpenedEvent>().Subscribe(OnRemoteClmPlayerOpened);
            _eventAggregator.GetEvent<ClmPlayerEditModeEvent>().Subscribe(OnClmPlayerEditModeChanged);
            // WhenAnyValue emits the current ParentCall once on subscription and again on every
            // change. ObserveOn moves each notification to the main thread, because the handler
            // can blur players.
            _callReportService.WhenAnyValue(x => x.ParentCall).ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnCallModeParentCallChanged);
        }

        /// <summary>
        /// True while the session's meeting context carries a non-empty meeting id. It gates Zoom
        /// sharing in sharePresInZoom, StopSharing and the PPT player start.
        /// </summary>
        public bool IsInZoomMeeting
        {
            get
            {
                return !string.IsNullOrEmpty(_SessionContextProvider.MeetingContext.MeetingId);
            }
        }

        /// <summary>
        /// Looks up the first MediaLibraryWindow known to the window provider. The window is cached
        /// only when one is found, so a miss is retried on the next access; without a window the
        /// property returns null.
        /// </summary>
        public WindowBase MediaLibraryWindow
        {
            get
            {
                if (_mediaLibraryWindow == null)
                {
                    var mediaLibraryWindow =
                        ServiceLocator.Current.GetInstance<ICrmWindowProvider>().GetWindowsOfType(typeof(MediaLibraryWindow)).FirstOrDefault();
                    if (mediaLibraryWindow != null)
                    {
                        _mediaLibraryWindow = mediaLibraryWindow;
                    }
                }
                return _mediaLibraryWindow;
            }
        }

        /// <summary>
        /// Read from user settings on every access, never cached. Only a value bool.TryParse
        /// accepts counts: "True" or "true" gives true, while "yes", an empty value or a missing
        /// setting gives false.
        /// </summary>
        public bool IsClmTestingFeaturesEnabled
        {
            get
            {
                var isTestingFeaturesEnabled = false;

                var enableTestingFeatures = _settingsService.GetSetting(ConstantsAPI.FLD_USER_ENABLE_CLM_TESTING_FEATURES, "user__sys");
                if (bool.TryParse(enableTestingFeatures, out var isEnabled))
                {
                    isTestingFeaturesEnabled = isEnabled;
                }

                return isTestingFeaturesEnabled;
            }
        }

        /// <summary>
        /// Blurs any open regular player whose content a finished download touched. A player is
        /// affected when its key is one of the downloaded presentation ids, when one of its slides
        /// uses the downloaded key message, or when one of its shared-resource key messages has
        /// that id. Entries that hold only a PPT, website or remote player are skipped.
        /// </summary>
        private void OnDownloadFinishedEvent(DownloadFinishedRequest request)
        {
            if (_openedPresentations == null || !_openedPresentations.Any()) return;

            foreach (var pair in _openedPresentations)
            {
                var player = pair.Value.ClmPlayer;
                if (player == null) continue;

                // Compared with the dictionary key, so an entry re-keyed by OnPresentationSaved
                // matches under its saved id.
                var blurPresentation = request.PresentationIds.Contains(pair.Key);
                var blurMessage = player.Pres.PresentationSlides.Any(slide => slide.KeyMessage.KeyMessageId == request.KeyMessageId);
                var blurSubKeyMessage = pair.Value.MediaLibraryPresentationViewModel.GetAllKeyMessages().Any(x => x.IsSharedResource && x.KeyMessageId == request.KeyMessageId);

                if (blurPresentation || blurMessage || blurSubKeyMessage)
                {
                    // CheckBeginInvokeOnUi makes the blur run on the UI thread, whichever thread
                    // published the download event.
                    DispatcherHelper.CheckBeginInvokeOnUi(() =>
                    {
                        player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                    });
                }
            }
        }

        /// <summary>
        /// Stores the new lists first, so FindCurrentVersion and GetSubPresentations below already
        /// see the fresh data. Then each open regular player runs a chain of checks against its
        /// current version; the first difference blurs the player with MEDIA_HAS_BEEN_UPDATED and
        /// ends the checks for that player. The boolean passed with the blur differs from check to
        /// check and is kept as written.
        /// </summary>
        private void OnPresentationsLoadedEvent(PresentationsLoadedEventModel request)
        {
            _allPresentations = request.Presentations;
            _sharedSourceKeyMessages = request.SharedSourceKeyMessages;
            
            if (_openedPresentations != null && _openedPresentations.Count > 0)
            {
                var callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
                // Deferred projection of the fresh list. It is handed to UpdateData for each
                // player and is null when no list was loaded.
                var availablePresentations = _allPresentations?.Select(x => x.Presentation);
                foreach (var pair in _openedPresentations)
                {
                    var openedPresentation = pair.Value;
                    var player = openedPresentation.ClmPlayer;
                    // New, unsaved players and players that are already unavailable are left
                    // alone; only existing, available players are compared.
                    if (player != null && !player.IsMediaUnavailable && !player.IsNew)
                    {
                        // In any edit mode the checks run against EditRollbackPres rather than
                        // Pres. If that is null, the player is left untouched, sub-presentation
                        // refresh included.
                        var isEditMode = player.EditMode != ClmPlayerEditMode.None;
                        // Looks up by presentation id or mobile id first, then by document id, so
                        // a presentation whose id changed can still be paired.
                        var currentVersionMcl = FindCurrentVersion(player.Pres.Id, player.Pres.DocumentId);                        

                      
                        // Preview status is refreshed before any check, so it updates even for
                        // players that are then blurred or skipped.
                        player.VMBottomNavBar?.UpdatePreviewStatus();

                        // With no current version the presentation is gone from the list, so it
                        // gets PRESENTATION_UNAVAILABLE instead of the update blur, and nothing
                        // further is done.
                        if (currentVersionMcl == null)
                        {
                            player.DisableCLMPlayerForBlur(ClmBlurType.PRESENTATION_UNAVAILABLE, true);

                            continue;
                        }

                        // Reconciliation is always applied to Pres, even in edit mode, and it runs
                        // before the comparisons.
                        player.Pres.ReconcileDocumentIdFromSync(currentVersionMcl.Presentation);

                        var player_presentation = isEditMode ? player.EditRollbackPres : player.Pres;

                        if(player_presentation is null)
                        {
                            continue;
                        }

                        // A string comparison that is ordinal and case-sensitive, so a rename that
                        // only changes letter case also blurs.
                        if (currentVersionMcl.Name != player_presentation.Name)
                        {
                            player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                            
                            continue;
                        }

                        if (currentVersionMcl.Presentation.LegacyIPadContentMode != player_presentation.LegacyIPadContentMode)
                        {
                            player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                            continue;
                        }
                        // Symmetric difference of the product id sets, with a null list treated as
                        // empty. For example, {A,B} against {B,C} leaves {A,C}, a count of 2, so
                        // the player blurs. Order and duplicates do not matter.
                        var player_presentation_productIds = player_presentation.GetProductIds()?.ToHashSet() ?? new();
                        var currentVersionMcl_productIds = currentVersionMcl.Presentation.GetProductIds() ?? [];
                        player_presentation_productIds.SymmetricExceptWith(currentVersionMcl_productIds);

                        if (player_presentation_productIds.Count > 0)
                        {
                            player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                            continue;
                        }

                        // Legacy presentations compare raw keyword strings, with empty and
                        // whitespace-only values turned into null first, so "", "  " and null all
                        // count as equal. Other presentations compare keyword id sets the same way
                        // as product ids.
                        if (player_presentation.IsLegacyPresentation)
                        {
                            var keywordsSlidesPresOne = string.IsNullOrWhiteSpace(player_presentation.Keywords) ? null : player_presentation.Keywords;
                            var keywordsSlidesPresTwo = string.IsNullOrWhiteSpace(currentVersionMcl.Presentation.Keywords) ? null : currentVersionMcl.Presentation.Keywords;

                            if (!string.Equals(keywordsSlidesPresOne, keywordsSlidesPresTwo))
                            {
                                player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                                continue;
                            }
                        }
                        else
                        {
                            var player_keywordsIds = player_presentation.GetKeywordIds()?.ToHashSet() ?? new();
                            var currentVersionMcl_keywordsIds = currentVersionMcl.Presentation.GetKeywordIds() ?? [];
                            player_keywordsIds.SymmetricExceptWith(currentVersionMcl_keywordsIds);
                            if (player_keywordsIds.Count > 0)
                            {
                                player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                                continue;
                            }
                        }

                        // Only slides not marked deleted are counted. For example, 5 active slides
                        // before and 6 now blurs at once; with equal counts the slides are
                        // compared one by one.
                        var newPresActiveSlides = currentVersionMcl.Slides.Where(x => !x.IsDeleted);
                        var currentPresActiveSlides = player_presentation.PresentationSlides.Where(x => !x.IsDeleted);
                        if (newPresActiveSlides?.Count() != currentPresActiveSlides?.Count())
                        {
                            player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                            continue;
                        }
                        else //same slide count
                        {
                            // Hidden slide ids are fetched once per player from the current
                            // version and used by the last check in the slide loop.
                            var hiddenSlides = ServiceLocator.Current
                                .GetInstance<IClmHiddenSlideService>().GetHiddenSlideIds(currentVersionMcl.Presentation);

                            //same slide count
                            foreach (var newVersionSlide in newPresActiveSlides.OrderBy(t => t.DisplayOrder))
                            {
                                // New slides are walked in DisplayOrder, and each is paired with
                                // the old slide that has the same DisplayOrder. Each failed check
                                // uses break, which leaves only this slide loop; the
                                // sub-presentation update further down still runs for the player.
                                var oldVersionSlide = currentPresActiveSlides.FirstOrDefault(t => t.DisplayOrder == newVersionSlide.DisplayOrder);

                                // Finds the current version's key message record for the new
                                // slide. Its CRC and product keys feed the later checks.
                                var dbNewKeyMessage = currentVersionMcl.KeyMessages.FirstOrDefault(x =>
                                    x.KeyMessageId == newVersionSlide.KeyMessage.KeyMessageId);

                                if (dbNewKeyMessage is null)//sub-KeyMessage was deleted
                                {
                                    player.DisableCLMPlayerForBlur(
                                        ClmBlurType.MEDIA_HAS_BEEN_UPDATED,
                                        false);
                                    break;
                                }

                                // Triggers when no old slide sits at this position or it holds a
                                // different key message. isPresentationAdded tells a moved slide
                                // from one that is new. For example, old [K1,K2] against new
                                // [K2,K1] fails at the first position, K2 is found among the old
                                // slides, and the flag is true.
                                if (oldVersionSlide is null ||
                                    oldVersionSlide.KeyMessage.KeyMessageId !=
                                    newVersionSlide.KeyMessage.KeyMessageId)
                                {
                                    var isPresentationAdded =
                                        currentPresActiveSlides.Any(s =>
                                            s.KeyMessage?.KeyMessageId ==
                                            newVersionSlide.KeyMessage.KeyMessageId);
                                    player.DisableCLMPlayerForBlur(
                                        ClmBlurType.MEDIA_HAS_BEEN_UPDATED,
                                        isPresentationAdded);
                                    break;
                                }

                                // A different media file CRC means the slide's file content
                                // changed even though its key message id did not.
                                if ((oldVersionSlide.KeyMessage.MediaFileCrc !=
                                     dbNewKeyMessage.MediaFileCrc))
                                {
                                    player.DisableCLMPlayerForBlur(
                                        ClmBlurType.MEDIA_HAS_BEEN_UPDATED,
                                        false);
                                    break;
                                }

                                // The lookup uses the old slide's id, which equals the new slide's
                                // id at this point because the position check passed. A missing
                                // record yields null notes, and a null against non-null notes
                                // blurs.
                                var oldKeyMessageSlideNotes = currentVersionMcl.KeyMessages
                                    .FirstOrDefault(x =>
                                        x.KeyMessageId ==
                                        oldVersionSlide.KeyMessage.KeyMessageId)
                                    ?.SlideNotes;

                                if (!string.Equals(oldVersionSlide.KeyMessage.SlideNotes,
                                        oldKeyMessageSlideNotes))
                                {
                                    player.DisableCLMPlayerForBlur(
                                        ClmBlurType.MEDIA_HAS_BEEN_UPDATED,
                                        true);
                                    break;
                                }

                                // Disabled actions are compared the same way as the slide notes,
                                // with an ordinal string comparison.
                                var oldKeyMessageDisabledActions = currentVersionMcl.KeyMessages
                                    .FirstOrDefault(x =>
                                        x.KeyMessageId ==
                                        newVersionSlide.KeyMessage.KeyMessageId)
                                    ?.DisableActions;
                                if (!string.Equals(oldVersionSlide.KeyMessage.DisableActions,
                                        oldKeyMessageDisabledActions))
                                {
                                    player.DisableCLMPlayerForBlur(
                                        ClmBlurType.MEDIA_HAS_BEEN_UPDATED,
                                        true);
                                    break;
                                }

                                // Symmetric difference of product keys between the old slide and
                                // the current record. Any key present on only one side blurs the
                                // player.
                                var profIdsVersion =
                                    oldVersionSlide.KeyMessage.UserProducts.Select(x => x.ProductKey).ToHashSet();
                                var profidiqVersion =
                                    dbNewKeyMessage.UserProducts.Select(x => x.ProductKey).ToList();
                                profIdsVersion.SymmetricExceptWith(profidiqVersion);
                                if (profIdsVersion.Count > 0)
                                {
                                    player.DisableCLMPlayerForBlur(
                                        ClmBlurType.MEDIA_HAS_BEEN_UPDATED,
                                        true);
                                    break;
                                }

                                // A slide counts as hidden now when its backing document id is in
                                // the hidden set; a missing document id or a missing set means not
                                // hidden. The result is compared with the old slide's IsHidden
                                // flag.
                                var mediaId = newVersionSlide.KeyMessage?.DocumentBackingObject?.document_id;
                                var isNowHidden = mediaId != null &&
                                                  hiddenSlides != null &&
                                                  hiddenSlides.Contains(mediaId);
                                if (isNowHidden !=
                                    oldVersionSlide.IsHidden)
                                {
                                    player.DisableCLMPlayerForBlur(
                                        ClmBlurType.MEDIA_HAS_BEEN_UPDATED,
                                        true);
                                    break;
                                }
                            }
                        }

                        // update sub presentations
                        if (!isEditMode)
                        {
                            // Sub-presentations and shared resources are refreshed only outside
                            // edit mode, so an edit session keeps its data.
                            var subPages = GetSubPresentations(currentVersionMcl)?.ToList();

                            var subPresSharedResources = new List<LogicalKeyMessage>();
                            // The shared resources handed to the player come from the latest
                            // load's key message list, not from the presentation itself.
                            if (IsSharedResourcesEnabled())
                            {
                                foreach (var sharedResource in _sharedSourceKeyMessages.Where(x => x.IsSharedResource))
                                {
                                    subPresSharedResources.Add(sharedResource);
                                }

                                // block this update when there are new shared resources not downloaded yet and it doesn't match with existing shared resources
                                if (player.Pres.IsCustom && !SObject.IsMobileID(player.Pres.Id))
                                {
                                    // For custom presentations whose id is not a mobile id, the
                                    // shared resources of the open view model are compared with
                                    // the current version's. A difference in count blurs the
                                    // player straight away.
                                    var currentSharedResources = openedPresentation.MediaLibraryPresentationViewModel.GetAllKeyMessages()?.Where(x => x.IsSharedResource).ToList();
                                    var newSharedResources = currentVersionMcl.GetAllKeyMessages()?.Where(x => x.IsSharedResource).ToList();
                                    if (currentSharedResources?.Count != newSharedResources?.Count)
                                    {
                                        player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, true);
                                    }
                                    else
                                    {
                                        // Anonymous types compare by value, so Intersect matches
                                        // on both id and CRC. For example, current
                                        // {(K1,c1),(K2,c2)} against new {(K1,c1),(K2,c3)}
                                        // intersect to 1 item, not 2, and the player blurs.
                                        var currentListDto = currentSharedResources.Select(x => new { x.KeyMessageId, x.MediaFileCrc }).ToList();
                                        var newListDto = newSharedResources.Select(x => new { x.KeyMessageId, x.MediaFileCrc }).ToList();
                                        var intersect = currentListDto.Intersect(newListDto).ToList();
                                        if (intersect.Count() != newSharedResources.Count)
                                        {
                                            player.DisableCLMPlayerForBlur(ClmBlurType.MEDIA_HAS_BEEN_UPDATED, false);
                                        }
                                    }
                                }
                            }

                            // Runs even when the player was blurred above, so it still receives
                            // the latest shared resources, sub-presentations and presentation
                            // list.
                            player.UpdateData(subPresSharedResources, subPages, availablePresentations);

                            // While call mode is on, a presentation the call does not allow is
                            // made unavailable after its refresh.
                            if (callReportService.IsCallModeEnabled && !currentVersionMcl.IsAllowedByCall)
                            {
                                MakeUnavailable4Call(openedPresentation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only while status is Sharing and the id matches the shared one; a paused share
        /// returns false.
        /// </summary>
        public bool IsSharing(string presentationId)
        {
            bool result = false;
            if (_zoomSharingStatus == SharingStatus.Sharing && presentationId.Equals(_zoomSharedPresentationId))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Only meaningful in the single-window layout, which holds at most one entry at a time. It
        /// returns null in the multi-window layout or when nothing is open.
        /// </summary>
        public ClmPlayerInfo SingleWindowCurrentlyOpenClmPlayerInfo
        {
            get
            {
                if (!IClmWindowingLayout.IsSingleWindow) return null;

                return _openedPresentations.Values.FirstOrDefault();
            }
        }
        
        public bool HasAnyOpenClmPlayer => _openedPresentations.Any();

        /// <summary>
        /// Convenience overload without slide parameters; the launch result is discarded.
        /// setChanged marks the opened presentation as changed, but only when an entry can be found
        /// after the launch.
        /// </summary>
        public void LaunchClmPlayer(
            IMediaLibraryClmPresentationViewModel pres,
            IEnumerable<IMediaLibraryClmPresentationViewModel> presentations,
            IEnumerable<LogicalKeyMessage> keyMessages,
            bool setChanged = false,
            ClmPlayerEditMode initialEditMode = ClmPlayerEditMode.None)
        {
            LaunchClmPlayer(pres, presentations, keyMessages, null, initialEditMode);

            if (setChanged)
            {
                var openedPresentation = GetOpenedClmPlayerInfo(pres.PresId, pres.Presentation?.MobileId);
                if (openedPresentation != null)
                {
                    openedPresentation.Presentation.IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Returns false for a null presentation or when the launch throws (the exception is
        /// logged). An already open player is reused and activated; otherwise the launcher for the
        /// presentation's player type decides the result.
        /// </summary>
        public bool LaunchClmPlayer(
            IMediaLibraryClmPresentationViewModel pres,
            IEnumerable<IMediaLibraryClmPresentationViewModel> presentations,
            IEnumerable<LogicalKeyMessage> keyMessages,
            GoToSlideParameters goToSlideParameters, 
            ClmPlayerEditMode initialEditMode = ClmPlayerEditMode.None)
        {
            if (pres == null)
            {
                return false;
            }

            // With no parameters the launch starts at slide 0 in Normal state, without Zoom
            // sharing.
            var startIndex = goToSlideParameters == null ? 0 : goToSlideParameters.StartIndex;
            var shareOnZoom = goToSlideParameters != null && goToSlideParameters.ShareOnZoom;
            var presentState = goToSlideParameters == null ? ClmPresentState.Normal : goToSlideParameters.PresentState;
            var blockLaunch = false;
            try
            {
                var openedPresentation = GetOpenedClmPlayerInfo(pres.PresId, pres.Presentation?.MobileId);
                
                // An open player is reused unless the request opens a find presentation inside
                // present mode; such a request must build a new embedded player instead.
                if (openedPresentation?.ClmPlayer != null &&
                    (goToSlideParameters is null || !goToSlideParameters.IsPresentModeFindPresentationMode))
                {
                    var shouldApplyCommonActions = true;

                    // A request to present a player that is not ready to present returns false;
                    // the window is still activated below.
                    if (presentState == ClmPresentState.Present && openedPresentation.ClmPlayer.NotReadyToPresent)
                    {
                        shouldApplyCommonActions = false;
                    }
                    else if (goToSlideParameters != null)
                    {
                        // Links are active only when call mode is off and the player is already
                        // presenting.
                        var linkActive = !ServiceLocator.Current.GetInstance<ICallReportService>().IsCallModeEnabled && openedPresentation.ClmPlayer.PresentMode == ClmPresentState.Present;
                        openedPresentation.ClmPlayer.VmClmContentViewer.GoToSlide(startIndex, new SubPresentationParams(false, true, linkActive));
                        
                        // A player in Normal state switches to Present, taking the windowed and
                        // presenter-view state of the originating presentation when it is still
                        // open.
                        if (presentState == ClmPresentState.Present &&
                            openedPresentation.ClmPlayer.PresentMode == ClmPresentState.Normal)
                        {
                            GetOriginatingPresentationState(goToSlideParameters, out var originatingWindowedState, out var originatingPresenterViewState);

                            openedPresentation.ClmPlayer.Present(false, originatingWindowedState, originatingPresenterViewState);
                        }

                        shouldApplyCommonActions = true;
                    }

                    // Multi-window only: activation is queued on the media library window's UI
                    // dispatcher at low priority.
                    if (IClmWindowingLayout.IsSingleWindow == false)
                    {
                        MediaLibraryWindow.ForceOnUILow(() =>
                        {
                            openedPresentation.ClmPlayer.Activate();
                        });
                    }

                    // Also true when no parameters are given, since shouldApplyCommonActions
                    // starts true.
                    return shouldApplyCommonActions;
                }
                
                // Replaced before a new player is built, because CreateClmPlayerVM,
                // GetSubPresentations and the Prepare callbacks read this list.
                _allPresentations = presentations;

                // OpenWith picks the player type; anything other than PPT or website uses the
                // regular slide player.
                if (pres.OpenWith == PlayerType.PPT)
                {
                    blockLaunch = LaunchPPTPlayer(pres);
                }
                else if (pres.OpenWith == PlayerType.WebsitePresentation)
                {
                    blockLaunch = LaunchWebsitePlayer(pres);
                }
                else
                {
                    blockLaunch = NavigateToRegularPlayer(pres, keyMessages, goToSlideParameters, initialEditMode);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }

            return blockLaunch;
        }

        /// <summary>
        /// Tries the dictionary key by presentation id, then by mobile id, then scans the values by
        /// Presentation.Id or MobileId; an empty argument skips its part. For example, an entry
        /// stored under "M1" whose Presentation.Id is now "P1" is not found by key for "P1" but is
        /// found by the scan. With both ids empty it returns null.
        /// </summary>
        private ClmPlayerInfo GetOpenedClmPlayerInfo(string presentationId, string mobileId = null)
        {
            if (_openedPresentations == null) return null;

            if (!string.IsNullOrEmpty(presentationId) && _openedPresentations.ContainsKey(presentationId)) return _openedPresentations[presentationId];
            if (!string.IsNullOrEmpty(mobileId) && _openedPresentations.ContainsKey(mobileId)) return _openedPresentations[mobileId];

            foreach (var pair in _openedPresentations.Values)
            {
                if (!string.IsNullOrEmpty(presentationId) && pair.Presentation.Id == presentationId ||
                    !string.IsNullOrEmpty(mobileId) && pair.Presentation.MobileId == mobileId)
                {
                    return pair;
                }
            }

            return null;
        }

        /// <summary>
        /// Works only in the single-window layout and only for a non-empty entry. It matches the
        /// embedded find presentation by id, ignoring case, or by mobile id when one is given, and
        /// returns the main entry that hosts it.
        /// </summary>
        private ClmPlayerInfo GetFindPresentationClmPlayerInfo(string presentationId, string mobileId = null)
        {
            var singleWindowCurrentlyOpenClmPlayerInfo = SingleWindowCurrentlyOpenClmPlayerInfo;
            if (singleWindowCurrentlyOpenClmPlayerInfo is { IsEmpty: false })
            {
                var findPresentation = singleWindowCurrentlyOpenClmPlayerInfo.FindPresentation;

                if (findPresentation is not null)
                {
                    if (string.Equals(findPresentation.Id, presentationId, StringComparison.OrdinalIgnoreCase) ||
                        mobileId.IsSomething() &&
                        string.Equals(findPresentation.MobileId, mobileId, StringComparison.OrdinalIgnoreCase))
                    {
                        return SingleWindowCurrentlyOpenClmPlayerInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Passed to each regular player as its SharePresInZoom callback. Outside a meeting or with
        /// an empty id nothing happens. The indexer throws for an id that is not a key, which the
        /// catch logs.
        /// </summary>
        private void sharePresInZoom(string presId)
        {
            try
            {
                if (IsInZoomMeeting && !string.IsNullOrEmpty(presId))
                {
                    var currentPresentation = _openedPresentations[presId]?.ClmPlayer;
                    if (currentPresentation?.ParentWindow != null)
                    {
                        var windowId = currentPresentation.ParentWindow.WindowHandle;
                        StartNewShareOnGoToSlide(windowId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void SharePresInZoomDebugWindowRect(IntPtr windowId)
        {
            Rect rect = new Rect();
            try
            {
                var user32 = User32.IsWindowVisible(windowId);
                var w1 = Win32Wrapper.IsIconic(windowId);
                var w2 = Win32Wrapper.GetWindowRect(windowId, ref rect);
                var w3 = DisplayFunctions.Display.FindFromWindowHandle(windowId);
                var w4 = DisplayFunctions.Display.FindFromWindowHandle(Win32Wrapper.GetForegroundWindow());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Attaches a website player to an existing entry or registers a new one, then starts
        /// browsing. Tracking begins only when browsing started, and the start result is returned.
        /// </summary>
        private bool LaunchWebsitePlayer(IMediaLibraryClmPresentationViewModel pres)
        {
            var WebsitePlayer = new ClmPlayer.WebsitePresentation.WebsitePresentationPlayer(_eventAggregator, pres.Presentation, false, OnSlideChanged, 0);
            if (_openedPresentations.TryGetValue(pres.PresId, out var openedPresentation))
            {
                openedPresentation.ClmPlayerWebsite = WebsitePlayer;
            }
            else
            {
                //start clm player session
                openedPresentation = new ClmPlayerInfo(pres, WebsitePlayer);
                _openedPresentations.Add(pres.PresId, openedPresentation);
            }

            // start playing the presentation
            var started = WebsitePlayer.StartBrowsing();
            if (started)
            {
                WebsitePlayer.StartTrackings();
            }
            return started;
        }

        /// <summary>
        /// Returns false without registering anything when the presentation is not a valid PPT file
        /// or the PPT application is not installed; the second case also shows a message box over
        /// the media library window. Otherwise the player is initialized, registered and started
        /// full screen.
        /// </summary>
        private bool LaunchPPTPlayer(IMediaLibraryClmPresentationViewModel pres)
        {
            if (!_mediaTypeUtils.IsValidPowerPointPresentation(pres))
            {
                _logger.Info("Unable to Launch PowerPoint: Invalid PowerPoint Presentation '" + (pres?.Name ?? string.Empty) + "'");

                return false;
            }

            if (!ClmPlayerPPTApp.IsPPTInstalled())
            {
                _logger.Info("Unable to Launch PowerPoint: PowerPoint not installed");

                _messageBox.ShowOKMessage(_messageService.GetMessageText("CANNOT_OPEN_POWERPOINT", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Unable to open PowerPoint"), MediaLibraryWindow.XamlRoot,
                    _messageService.GetMessageText("ERROR", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Error"));

                return false;
            }

            var pptPlayer = new ClmPlayerPPTApp(_eventAggregator, pres.Presentation, false, OnSlideChanged, 0);

            // Localized strings the player looks up by these keys. Each GetMessageText call
            // carries the fallback text used when the catalog has no entry.
            Dictionary<string, string> parameters = new()
            {
                {"SelectSlideToShareEngage", _messageService.GetMessageText("SELECT_SLIDE_TO_SHARE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Please select a slide on the left to begin sharing")},
                {"ContactHostError"," "},
                {"Error", _messageService.GetMessageText("ERROR", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Error")},
                {"OK" ,_messageService.GetMessageText("OK", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "OK")},
                {"PresentationNotDownloaded" ,_messageService.GetMessageText("TARGET_PRESENTATION_NOT_DOWNLOADED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Target Presentation: {0} has not been downloaded")},
                {ConstantsClm.MSG_PageWidth, _messageService.GetMessageText("CLM_PAGE_WIDTH", MessageCatalogConstants.MSG_CAT_CLM,"Page Width")},
                {ConstantsClm.MSG_ActualSize, _messageService.GetMessageText("CLM_ACTUAL_SIZE", MessageCatalogConstants.MSG_CAT_CLM,"Actual Size")},
                {ConstantsClm.MSG_PageFit, _messageService.GetMessageText("CLM_PAGE_FIT", MessageCatalogConstants.MSG_CAT_CLM,"Page Fit")},
                {ConstantsClm.MSG_CLOSE, _messageService.GetMessageText("CLOSE", MessageCatalogConstants.MSG_CAT_COMMON,"Close")},
                {ConstantsClm.MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND, _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND , MessageCatalogConstants.MSG_CAT_CLM, "CLM target Presentation '{0}' where Product='{1}' and DetailGroup='{2}' was not found") }
            };

            // Settings are grouped by settings object and then by field name, and read from the
            // settings service when the launch happens.
            var userSettings = new Dictionary<string, Dictionary<string, object>>
            {
                { "tortenex_settings__v", new()
                    {
                        { "clm_video_autoplay__v", _settingsService.GetSetting("clm_video_autoplay__v", "tortenex_settings__v") },
                        { "clm_enable_auto_launch__v", _settingsService.GetSetting("clm_enable_auto_launch__v", "tortenex_settings__v") }
                    }
                }
            };

            // The token and endpoint are read through null-conditional access, so the player gets
            // null when no session context is available.
            pptPlayer.Init(parameters, _SessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken, _SessionContextProvider?.AuthContext?.RestApiParams?.EndPoint, userSettings);

            if (_openedPresentations.TryGetValue(pres.PresId, out var openedPresentation))
            {
                openedPresentation.ClmPlayerPPT = pptPlayer;
            }
            else
            {
                //start clm player session
                openedPresentation = new ClmPlayerInfo(pres, pptPlayer);
                _openedPresentations.Add(pres.PresId, openedPresentation);
            }

            // start playing the presentation
            if (pptPlayer.Start(MediaLibraryWindow, IsInZoomMeeting, false, StartingWindowState.FullScreen, IsClmTestingFeaturesEnabled))
            {
                // start key message session
                pptPlayer.StartTrackings();
                return true;
            }

            // On start failure the entry under this presentation id is removed again and the
            // failure is logged.
            _openedPresentations.Remove(pres.PresId);
            _logger.Error("Error starting PowerPoint");

            return false;
        }

        /// <summary>
        /// The setter ignores FullScreen, so the field keeps the last windowed or normal state. For
        /// example, setting Normal and then FullScreen leaves Normal.
        /// </summary>
        private ClmPlayerWindowState LastNonFullScreenWindowState
        {
            get => _lastNonFullScreenWindowState;
            set
            {
                if (value != ClmPlayerWindowState.FullScreen)
                {
                    _lastNonFullScreenWindowState = value;
                }
            }
        }

        private bool _isEditModePending;
        /// <summary>
        /// Read and written through the thread-safe helpers, so listeners are notified only when
        /// the value actually changes. UpdateIsEditModePending recomputes it.
        /// </summary>
        public bool IsEditModePending 
        { 
            get { return this.GetWithTS(ref _isEditModePending); }
            set { this.RaiseAndSetIfChangedTS(ref _isEditModePending, value); }
        }

        /// <summary>
        /// Builds and initializes a regular player view model without showing it. The parent window
        /// defaults to the media library window. PreparePresentation and PrepareSubPresentations
        /// are passed in so the player can later resolve linked presentations from
        /// _allPresentations.
        /// </summary>
        private ClmPlayer.ViewModel.VMClmPlayer CreateClmPlayerVM(
            IMediaLibraryClmPresentationViewModel pres,
            IEnumerable<LogicalKeyMessage> keyMessages,
            GoToSlideParameters goToSlideParameters,
            ClmPlayerEditMode initialEditMode = ClmPlayerEditMode.None,
            ClmInitialWindowedState initialWindowedState = Tortenex.CrmDesktop.Common.Features.ClmInitialWindowedState.Default,
            ClmPlayer.Utils.PresenterViewCarryoverProperties initialPresenterViewState = null,
            WindowBase parentWindow = null)
        {
            parentWindow ??= MediaLibraryWindow;
            var startIndex = goToSlideParameters == null ? 0 : goToSlideParameters.StartIndex;
            var shareOnZoom = goToSlideParameters != null && goToSlideParameters.ShareOnZoom;
            
            var presentState = goToSlideParameters == null ? ClmPresentState.Normal : goToSlideParameters.PresentState;
            var findPresentationMode = goToSlideParameters is { IsFindPresentationMode: true };
            var presentModeFindPresentationMode = goToSlideParameters is { IsPresentModeFindPresentationMode: true };
            var fromReload = goToSlideParameters?.FromReload ?? false;
            var ignoreAutoLaunchSetting = goToSlideParameters?.IgnoreAutoLaunchSetting ?? false;

            var clmParameters = new Dictionary<string, string>()
                {
                    {"SelectSlideToShareEngage", _messageService.GetMessageText("SELECT_SLIDE_TO_SHARE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Please select a slide on the left to begin sharing")},
                    {"ContactHostError", " "},
                    {"Error", _messageService.GetMessageText("ERROR", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Error")},
                    {"OK" ,_messageService.GetMessageText("OK", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "OK")},
                    {"PresentationNotDownloaded" ,_messageService.GetMessageText("TARGET_PRESENTATION_NOT_DOWNLOADED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Target Presentation: {0} has not been downloaded") },
                    {ConstantsClm.MSG_PageWidth, _messageService.GetMessageText("CLM_PAGE_WIDTH", MessageCatalogConstants.MSG_CAT_CLM,"Page Width")},
                    {ConstantsClm.MSG_ActualSize, _messageService.GetMessageText("CLM_ACTUAL_SIZE", MessageCatalogConstants.MSG_CAT_CLM,"Actual Size")},
                    {ConstantsClm.MSG_PageFit, _messageService.GetMessageText("CLM_PAGE_FIT", MessageCatalogConstants.MSG_CAT_CLM,"Page Fit")},
                    {ConstantsClm.MSG_CLOSE, _messageService.GetMessageText("CLOSE", MessageCatalogConstants.MSG_CAT_COMMON,"Close")},
                    {ConstantsClm.MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND, _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND , MessageCatalogConstants.MSG_CAT_CLM, "CLM target Presentation '{0}' where Product='{1}' and DetailGroup='{2}' was not found")}
                };

            var userSettings = new Dictionary<string, Dictionary<string, object>>
            {
                { "tortenex_settings__v", new()
                    {
                        { "clm_video_autoplay__v", _settingsService.GetSetting("clm_video_autoplay__v", "tortenex_settings__v") },
                        { "clm_nav_bar_hide_content__v", _settingsService.GetSetting("clm_nav_bar_hide_content__v", "tortenex_settings__v") },
                        { "clm_enable_auto_launch__v", _settingsService.GetSetting("clm_enable_auto_launch__v", "tortenex_settings__v") }
                    }
                }
            };

            // Sub-presentations come from the presentation's slides; null is turned into an empty
            // sequence before ToList.
            var subPages = GetSubPresentations(pres);
            subPages = subPages ?? Enumerable.Empty<LogicalPresentation>();
            // Copies the send flag onto the presentation model before the player is built from it.
            pres.Presentation.IsSendPresentationEnabled = pres.IsSendPresentationEnabled;

            var clmPlayerVM = new ClmPlayer.ViewModel.VMClmPlayer(
                _eventAggregator,
                pres.Presentation,
                shareOnZoom,
                startIndex,
                presentState,
                parentWindow,
                initialWindowedState,
                initialPresenterViewState,
                initialEditMode,
                findPresentationMode,
                presentModeFindPresentationMode,
                _messageService,
                ServiceLocator.Current.GetInstance<ICrmWindowProvider>(),
                ServiceLocator.Current.GetInstance<ICustomPresentationService>(),
                pres.SendPresentationProps,
                subPages.ToList(),
                IsClmTestingFeaturesEnabled,
                PreparePresentation,
                PrepareSubPresentations,
                fromReload,
                ignoreAutoLaunchSetting)
                {
                    NewSlide = OnSlideChanged,
                };

            if (IClmWindowingLayout.IsSingleWindow)
            {
                // The pattern matches when a player is open and its last normal or windowed state
                // is not FullScreen. For example, Windowed is carried over, while FullScreen or no
                // open player falls back to the stored LastNonFullScreenWindowState.
                if (SingleWindowCurrentlyOpenClmPlayerInfo is { ClmPlayer: { LastNormalOrWindowedViewState: not ClmPlayerWindowState.FullScreen and var currentState } })
                {
                    clmPlayerVM.InitialNormalOrWindowedViewState = currentState;
                }
                else
                {
                    clmPlayerVM.InitialNormalOrWindowedViewState = LastNonFullScreenWindowState;
                }
            }

            // Init receives the strings and settings before shared resources and the presentation
            // list are supplied.
            clmPlayerVM.Init(clmParameters, _SessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken, _SessionContextProvider?.AuthContext?.RestApiParams?.EndPoint, userSettings);

            // Shared resources are passed only when the database has any and the caller supplied
            // key messages.
            if (IsSharedResourcesEnabled() && keyMessages != null)
            {
                var subPresSharedResources = new List<LogicalKeyMessage>();
                foreach (var sharedResource in keyMessages.Where(x => x.IsSharedResource))
                {
                    subPresSharedResources.Add(sharedResource);
                }

                clmPlayerVM.InitSharedResources(subPresSharedResources);
            }

            // The list can be null when nothing has been loaded yet.
            clmPlayerVM.InitPresentations(_allPresentations?.Select(x => x.Presentation));

            return clmPlayerVM;
        }

        /// <summary>
        /// Always returns true. Three find-presentation shortcuts embed the new player into an
        /// already open one. Otherwise the open single-window player is closed first, a new view
        /// model and container page are built and registered, shown by in-frame navigation or a new
        /// window, initialized, and announced through ClmPlayerOpenedEvent.
        /// </summary>
        private bool NavigateToRegularPlayer(
            IMediaLibraryClmPresentationViewModel pres,
            IEnumerable<LogicalKeyMessage> keyMessages,
            GoToSlideParameters goToSlideParameters, ClmPlayerEditMode initialEditMode = ClmPlayerEditMode.None)
        {
            // Find presentation mode embeds the new player into the open player's find panel,
            // provided that panel is visible and the main player is in Normal state.
            if (goToSlideParameters is { IsFindPresentationMode: true })
            {
                var openedPresentation = SingleWindowCurrentlyOpenClmPlayerInfo;
                if (openedPresentation?.ClmPlayerContainerPageVM is { IsFindPresentationVisible: true })
                {
                    var mainPlayer = openedPresentation.ClmPlayer;
                    if (mainPlayer?.PresentMode == ClmPresentState.Normal)
                    {
                        var findPresentationViewModel = CreateClmPlayerVM(pres, keyMessages, goToSlideParameters);
                        openedPresentation.ClmPlayerContainerPageVM.OpenFindPresentationClmPlayer(findPresentationViewModel);
                        
                        return true;
                    }
                }
            }

            // Present-mode find opens inside the container page when that panel is open and the
            // main player is presenting.
            if (goToSlideParameters is { IsPresentModeFindPresentationMode: true })
            {
                var openedPresentation = SingleWindowCurrentlyOpenClmPlayerInfo;
                if (openedPresentation?.ClmPlayerContainerPageVM is { IsPresentModeFindPresentationOpen: true })
                {
                    var mainPlayer = openedPresentation.ClmPlayer;
                    if (mainPlayer?.PresentMode == ClmPresentState.Present)
                    {
                        var findPresentationViewModel = CreateClmPlayerVM(pres, keyMessages, goToSlideParameters);
                        openedPresentation.ClmPlayerContainerPageVM.OpenPresentModeFindPresentationClmPlayer(findPresentationViewModel);
                        
                        return true;
                    }
                }
            }

            // Otherwise present-mode find opens in the presenter view, if the main player is
            // presenting with its presenter view open.
            if (goToSlideParameters is { IsPresentModeFindPresentationMode: true })
            {
                var mainPlayer = SingleWindowCurrentlyOpenClmPlayerInfo.ClmPlayer;
                if (mainPlayer?.PresentMode == ClmPresentState.Present &&
                    mainPlayer.PresenterView is { IsOpen: true } presenterView)
                {
                    var findPresentationViewModel = CreateClmPlayerVM(pres, keyMessages, goToSlideParameters);
                    presenterView.PresenterViewVM.OpenFindPresentationClmPlayer(findPresentationViewModel);

                    return true;
                }
            }

            ClmInitialWindowedState originatingWindowedState = Tortenex.CrmDesktop.Common.Features.ClmInitialWindowedState.Default;
            ClmPlayer.Utils.PresenterViewCarryoverProperties originatingPresenterViewState = null;

            // The single-window layout shows one player at a time: the open player's windowed
            // state and presenter-view carryover are captured, and then it is closed before the
            // new one opens.
            if (IClmWindowingLayout.IsSingleWindow)
            {
                var openedPresentation = SingleWindowCurrentlyOpenClmPlayerInfo;
                if (openedPresentation is { IsEmpty: false } && openedPresentation.ClmPlayer is { } originalPlayer)
                {
                    originatingWindowedState = originalPlayer.IsSlideshowWindowed
                        ? ClmInitialWindowedState.Windowed
                        : ClmInitialWindowedState.Fullscreen;
                    originatingPresenterViewState = originalPlayer.PresenterView.CarryoverState;

                    // close current Engage app opened CLM presentation window
                    SingleWindowCurrentlyOpenClmPlayerInfo?.Close(true);
                }
            }
            else if (goToSlideParameters != null)
            {
                // In the multi-window layout the originating player stays open; only its windowed
                // state and presenter-view open state are carried over.
                var openedPresentation = GetOpenedClmPlayerInfo(goToSlideParameters.OriginatingPresId);
                if (openedPresentation is { IsEmpty: false } && openedPresentation.ClmPlayer is { } originalPlayer)
                {
                    originatingWindowedState = originalPlayer.IsSlideshowWindowed
                        ? ClmInitialWindowedState.Windowed
                        : ClmInitialWindowedState.Fullscreen;
                    originatingPresenterViewState =
                        new(){ OpenState = originalPlayer.PresenterView.CarryoverState.OpenState,};
                }
            }

            // The single-window layout reuses the media library window; the multi-window layout
            // gets a new ClmPlayerMainWindow.
            var newWindow = MediaLibraryWindow;

            if (IClmWindowingLayout.IsSingleWindow == false)
            {
                newWindow = new ClmPlayerMainWindow();
            }
            
            var clmPlayerVM = CreateClmPlayerVM(pres, keyMessages, goToSlideParameters, initialEditMode, originatingWindowedState, originatingPresenterViewState, newWindow);
            clmPlayerVM.SharePresInZoom = sharePresInZoom;
            var clmContainerPageVM = new ClmPlayerContainerPageVM(clmPlayerVM,
                ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>());

            // Attaches to an existing entry, for example one already holding another player kind,
            // or registers a new one.
            if (_openedPresentations.TryGetValue(pres.PresId, out var openedPresentation2))
            {
                openedPresentation2.ClmPlayerContainerPageVM = clmContainerPageVM;
            }
            else
            {
                //start clm player session
                openedPresentation2 = new ClmPlayerInfo(pres, clmContainerPageVM);
                _openedPresentations.Add(pres.PresId, openedPresentation2);
            }

            // The single-window layout navigates the frame to the container page; the multi-window
            // layout binds a window view model and activates the window.
            if (IClmWindowingLayout.IsSingleWindow)
            {
                //start playing the presentation
                ServiceLocator.Current.GetInstance<INavigationServiceBase>()
                    .Navigate(typeof(ClmPlayerContainerPage), clmContainerPageVM);
            }
            else
            {
                var vm = new VMClmPlayerMainWindow(clmContainerPageVM);
                newWindow.DataContext = vm;
                newWindow.Activate();
            }
            
            // Init runs after the page or window is set up, and the opened event carries the
            // window handle, or IntPtr.Zero when there is no window.
            clmContainerPageVM.Init();
            _eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Publish(new ClmPlayerWindowInfo(newWindow?.WindowHandle ?? IntPtr.Zero));

            return true;
        }

        /// <summary>
        /// An existing remote player for this presentation is reused after the originating player
        /// is closed. Otherwise every other remote player is closed, a new controller is built and
        /// initialized, parked in _pendingRemoteClmPlayerInfo, and started. Registration in the map
        /// waits for OnRemoteClmPlayerOpened. Returns true once Start completes.
        /// </summary>
        public async Task<bool> LaunchRemoteClmPlayer(
            IMediaLibraryClmPresentationViewModel pres,
            IEnumerable<LogicalKeyMessage> keyMessages,
            ISendPresentationVM sendPresentationVM,
            GoToSlideParameters goToSlideParameters)
        {
            // block launch option if any slide player is loading
            // since LaunchRemoteClmPlayer is always called after LaunchClmPlayer then player MUST be initialized already
            ClmPlayer.Interfaces.IVMClmPlayer originatingPlayer = null;
            if (goToSlideParameters != null && !String.IsNullOrWhiteSpace(goToSlideParameters.OriginatingPresId))
            {
                var openedPresentation = GetOpenedClmPlayerInfo(goToSlideParameters.OriginatingPresId);
                originatingPlayer = openedPresentation?.ClmPlayer;
            }

            // don't open remote meeting if same presentation is already open
            var _openedPresentationInfo = GetOpenedClmPlayerInfo(pres.PresId, pres.Presentation?.MobileId);
            // A remote player already registered for this presentation is activated instead of
            // opening a second one.
            if (_openedPresentationInfo is { RemoteClmPlayer: not null })
            {
                if (originatingPlayer != null)
                {
                    // close parent CLM player since remote player already exists
                    originatingPlayer.IsClosePartOfTheFlow = true;
                    originatingPlayer.CloseClmPlayer(false);
                }

                _openedPresentationInfo.RemoteClmPlayer.Activate();
                return true;
            }

            // close any other open remote meetings
            foreach (var openedPresentationInfo in _openedPresentations.Values)
            {
                // Only one remote meeting player is kept: every registered remote player is asked
                // to close before the new one starts.
                if (openedPresentationInfo.RemoteClmPlayer != null)
                    openedPresentationInfo.RemoteClmPlayer.VMRemoteClmPlayer?.CloseClmPlayer(false, false);
            }

            // With no parameters the player starts at slide 0 without Zoom sharing.
            int startIndex = goToSlideParameters == null ? 0 : goToSlideParameters.StartIndex;
            var shareOnZoom = goToSlideParameters != null && goToSlideParameters.ShareOnZoom;

            var remotePlayer = new RemoteClmPlayerController(_eventAggregator, pres.Presentation, shareOnZoom, _messageService, OnRemoteClmSlideChanged, startIndex);
            Dictionary<string, string> parameters = new()
            {
                {"SelectSlideToShareEngage", _messageService.GetMessageText("SELECT_SLIDE_TO_SHARE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Please select a slide on the left to begin sharing")},
                {"ContactHostError"," "},
                {"Error", _messageService.GetMessageText("ERROR", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Error")},
                {"OK" ,_messageService.GetMessageText("OK", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "OK")},
                {"PresentationNotDownloaded" ,_messageService.GetMessageText("TARGET_PRESENTATION_NOT_DOWNLOADED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Target Presentation: {0} has not been downloaded") },
                {ConstantsClm.MSG_PageWidth, _messageService.GetMessageText("CLM_PAGE_WIDTH", MessageCatalogConstants.MSG_CAT_CLM,"Page Width")},
                {ConstantsClm.MSG_ActualSize, _messageService.GetMessageText("CLM_ACTUAL_SIZE", MessageCatalogConstants.MSG_CAT_CLM,"Actual Size")},
                {ConstantsClm.MSG_PageFit, _messageService.GetMessageText("CLM_PAGE_FIT", MessageCatalogConstants.MSG_CAT_CLM, "Page Fit")},
                {ConstantsClm.MSG_CLOSE, _messageService.GetMessageText("CLOSE", MessageCatalogConstants.MSG_CAT_COMMON,"Close")},
                {ConstantsClm.MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND, _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND , MessageCatalogConstants.MSG_CAT_CLM, "CLM target Presentation '{0}' where Product='{1}' and DetailGroup='{2}' was not found")}
            };
            var userSettings = new Dictionary<string, Dictionary<string, object>>
            {
                { "tortenex_settings__v", new()
                    {
                        { "clm_video_autoplay__v", _settingsService.GetSetting("clm_video_autoplay__v", "tortenex_settings__v") },
                        { "clm_nav_bar_hide_content__v", _settingsService.GetSetting("clm_nav_bar_hide_content__v", "tortenex_settings__v") },
                        { "clm_enable_auto_launch__v", _settingsService.GetSetting("clm_enable_auto_launch__v", "tortenex_settings__v") }
                   }
                }
            };
            remotePlayer.Init(parameters, _SessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken, _SessionContextProvider?.AuthContext?.RestApiParams?.EndPoint, userSettings);

            var subPages = GetSubPresentations(pres);
            // Sub-presentations are passed only when the slides reference at least one loaded
            // presentation.
            if (subPages != null && subPages.Count() > 0)
            {
                remotePlayer.InitSubPres(subPages);
            }

            if (IsSharedResourcesEnabled())
            {
                var subSharedResources = new List<LogicalKeyMessage>();
                foreach (var sharedResource in keyMessages.Where(x => x.IsSharedResource))
                {
                    subSharedResources.Add(sharedResource);
                }

                remotePlayer.InitSharedResources(subSharedResources);
            }

            remotePlayer.InitPresentations(_allPresentations?.Select(x => x.Presentation));

            // update open Presentations once Remote CLM player load successfully
            _pendingRemoteClmPlayerInfo = new ClmPlayerInfo(pres, remotePlayer);

            await remotePlayer.Start(
                MediaLibraryWindow,
                sendPresentationVM,
                new RemoteClmShareProperties(pres.SendPresentationProps, false),
                originatingPlayer,
                IsClmTestingFeaturesEnabled,
                PreparePresentation,
                PrepareSubPresentations);

            return true;
        }

        /// <summary>
        /// Accepts the event only for the pending presentation id. In the single-window layout all
        /// open players are closed first. Remove and then Add replace any entry under that id
        /// without a duplicate-key exception, and the pending slot is cleared.
        /// </summary>
        private void OnRemoteClmPlayerOpened(RemoteClmPlayerController remoteClmPlayerController)
        {
            if (remoteClmPlayerController == null) return;
            if (_pendingRemoteClmPlayerInfo == null) return;
            if (_pendingRemoteClmPlayerInfo.Presentation.Id != remoteClmPlayerController.PresId) return;

            // remove previous remote meeting
            if (IClmWindowingLayout.IsSingleWindow)
            {
                CloseAllOpenPresentations();
            }

            _openedPresentations.Remove(remoteClmPlayerController.PresId);
            _openedPresentations.Add(remoteClmPlayerController.PresId, _pendingRemoteClmPlayerInfo);
            _pendingRemoteClmPlayerInfo = null;
        }

        /// <summary>
        /// The first loaded presentation whose PresId or mobile id equals presId wins. A non-blank
        /// document id is the fallback; otherwise, or without a loaded list, the result is null.
        /// </summary>
        private IMediaLibraryClmPresentationViewModel FindCurrentVersion(string presId, string documentId)
        {
            var currentVersionMcl = _allPresentations?.FirstOrDefault(t => t.PresId == presId || t.Presentation.MobileId == presId);
            if (currentVersionMcl == null)
            {
                if (!string.IsNullOrWhiteSpace(documentId))
                {
                    return _allPresentations?.FirstOrDefault(t => t.Presentation.DocumentId == documentId);
                }

                return null;
            }

            return currentVersionMcl;
        }

        /// <summary>
        /// Relaunches an open regular player with its current version. Zoom sharing and present
        /// state are captured before closing, then the player is reopened at slide 0 with
        /// fromReload set.
        /// </summary>
        private void OnReloadPresentationEvent(ReloadPresentationRequest obj)
        {
            var currentVersionMcl = FindCurrentVersion(obj.PresentationId, obj.DocumentId);
            if (currentVersionMcl == null)
            {
                return;
            }

            // The request's presentation id is used for both the id lookup and the mobile id
            // lookup.
            var openedPresentation = GetOpenedClmPlayerInfo(obj.PresentationId, obj.PresentationId);
            if (openedPresentation == null || openedPresentation.IsEmpty || openedPresentation.ClmPlayer == null)
            {
                return;
            }

            var isSharingOnZoom = IsSharing(obj.PresentationId);
            var presentState = openedPresentation.ClmPlayer.PresentMode;
            openedPresentation.Close();

            // The relaunch is queued on the UI dispatcher at low priority rather than run inline
            // after Close.
            DispatcherHelper.ForceBeginInvokeOnUi(() =>
            {
                LaunchClmPlayer(currentVersionMcl, _allPresentations,
                    _sharedSourceKeyMessages,
                    new GoToSlideParameters(0, isSharingOnZoom, presentState, fromReload: true));
            }, DispatcherQueuePriority.Low);
        }

        private void StartNewShareOnGoToSlide(IntPtr windowId)
        {
            var appScreenSharingController = ServiceLocator.Current.GetInstance<IAppScreenSharingController>();

            // Each option is enabled only when the Zoom SDK supports it and the user turned it on.
            var isShareSoundEnabled = _zoomSdkWrapper.IsSupportEnableShareComputerSound() && appScreenSharingController.GetIsShareSoundEnabled();
            var isOptimizeVideoEnabled = _zoomSdkWrapper.IsSupportEnableOptimizeForFullScreenVideoClip() && appScreenSharingController.GetIsOptimizeVideoEnabled();

            StartNewShareOnGoToSlide(windowId, appScreenSharingController, isShareSoundEnabled, isOptimizeVideoEnabled);
        }

        private void StartNewShareOnGoToSlide(IntPtr windowId, IAppScreenSharingController appScreenSharingController, bool isShareSoundEnabled, bool isOptimizeVideoEnabled)
        {
            // Every share started from here is reported with the PRESENT_MODE window state.
            appScreenSharingController.StartNewShare(windowId, CLM_PLAYER_WINDOW_STATE.PRESENT_MODE, isShareSoundEnabled, isOptimizeVideoEnabled);
        }

        /// <summary>
        /// Callback for players: returns the loaded version with the same PresId, or null when it
        /// is not loaded.
        /// </summary>
        private LogicalPresentation PreparePresentation(LogicalPresentation presentation)
        {
            var sourcePresInfo = _allPresentations.FirstOrDefault(x => x.PresId == presentation.Id);
            if (sourcePresInfo == null)
            {
                return null;
            }

            return sourcePresInfo.Presentation;
        }

        /// <summary>
        /// Callback for players; a null result is turned into an empty list so players need no null
        /// check.
        /// </summary>
        private IEnumerable<LogicalPresentation> PrepareSubPresentations(LogicalPresentation presentation)
        {
            var subPresInfo = GetSubPresentations(presentation);
            if (subPresInfo == null)
            {
                return new List<LogicalPresentation>();
            }

            return subPresInfo;
        }

        /// <summary>
        /// Collects the SubPresentationId of each slide that has one and resolves them against the
        /// loaded list.
        /// </summary>
        private IEnumerable<LogicalPresentation> GetSubPresentations(IMediaLibraryClmPresentationViewModel pres)
        {
            if (pres == null || _allPresentations == null) return null;

            var activePresentationSlides = pres.Slides.Where(x => !string.IsNullOrEmpty(x.SubPresentationId));
            var presentationIds = activePresentationSlides.Select(x => x.SubPresentationId);

            return GetPresentationsById(presentationIds);
        }

        /// <summary>
        /// Same as the view-model overload, but reads the slides of a presentation model.
        /// </summary>
        public IEnumerable<LogicalPresentation> GetSubPresentations(LogicalPresentation pres)
        {
            if (pres == null || _allPresentations == null) return null;

            var activePresentationSlides = pres.PresentationSlides.Where(x => !string.IsNullOrEmpty(x.SubPresentationId));
            var presentationIds = activePresentationSlides.Select(x => x.SubPresentationId);

            return GetPresentationsById(presentationIds);
        }

        /// <summary>
        /// Returns null when there are no ids or no loaded presentations. Otherwise it returns the
        /// loaded presentations whose PresId is among the ids, in the loaded list's order and once
        /// each. For example, slides that link P3, P2 and P2 give [P2, P3] when P2 comes first in
        /// the list.
        /// </summary>
        private IEnumerable<LogicalPresentation> GetPresentationsById(IEnumerable<string> presIds)
        {
            if (presIds == null || !presIds.Any() || _allPresentations == null || !_allPresentations.Any())
            {
                return null;
            }

            var result = new List<LogicalPresentation>();
            foreach (var p in _allPresentations.Where(x => presIds.Contains(x.PresId)))
            {
                result.Add(p.Presentation);
            }

            return result;
        }

        /// <summary>
        /// Probes the database once per service lifetime. The cache is set to false before the
        /// query, so a failing query leaves false cached. The EXISTS query is true when any key
        /// message has a non-null, non-empty shared resource value.
        /// </summary>
        private bool IsSharedResourcesEnabled()
        {
            if (_isSharedResourcesEnabled.HasValue) return _isSharedResourcesEnabled.Value;
            
            _isSharedResourcesEnabled = false;
            try
            {
                var query =
                    _dataBaseService.CreateCommand(_dataBaseService.MainDbConn,
                        "SELECT EXISTS(SELECT 1 FROM key_message__v WHERE (shared_resource__v <> '' AND shared_resource__v IS NOT NULL))");
                _isSharedResourcesEnabled = query.ExecuteScalar<bool>();
            }
            catch
            {
                // column doesn't exist in this version of the database, ignore.
            }

            return _isSharedResourcesEnabled.Value;
        }

        /// <summary>
        /// Matches by PresId only, not by mobile id; an empty id or no loaded list returns null.
        /// </summary>
        private IMediaLibraryClmPresentationViewModel GetMediaLibraryClmPresentationViewModel(string presentationId)
        {
            if (string.IsNullOrEmpty(presentationId) || _allPresentations == null) return null;

            return _allPresentations.FirstOrDefault(p => p.PresId == presentationId);
        }

        /// <summary>
        /// Ends the tracking session of a closed player and clears its slots. The first branch
        /// handles a main player (remote or regular); the else branch handles a find presentation
        /// embedded in another player. Because this is async void, failures inside the try are
        /// logged rather than surfacing to the publisher.
        /// </summary>
        private async void OnClmPlayerClosed(ClmPlayerCloseAndSaveParams closeAndSaveParams)
        {
            var presentationViewModel = GetMediaLibraryClmPresentationViewModel(closeAndSaveParams.PresId);
            presentationViewModel?.RefreshLastOpenedDate();

            LogMediaTypesViewed(closeAndSaveParams.PresId);

            try
            {
                var openedPresentation = GetOpenedClmPlayerInfo(closeAndSaveParams.PresId);
                if (openedPresentation != null && !openedPresentation.IsEmpty && !closeAndSaveParams.IsAnyFindPresentationMode)
                {
                    // The remote flag picks the remote or the regular tracker, and the session end
                    // is awaited before the player references are cleared.
                    var keyMessageTracker = openedPresentation.GetKeyMessageTracker(closeAndSaveParams.IsRemoteClm);
                    if (keyMessageTracker != null)
                    {
                        await keyMessageTracker.OnClmPlayerSessionEnd();
                    }

                    if (closeAndSaveParams.IsRemoteClm)
                    {
                        // The remote player closed before it was registered: it is closed and
                        // dropped from the pending slot. The early return skips entry removal,
                        // navigation and the edit-mode refresh.
                        if (_pendingRemoteClmPlayerInfo != null && _pendingRemoteClmPlayerInfo.RemoteClmPlayer != null && _pendingRemoteClmPlayerInfo.RemoteClmPlayer.PresId == closeAndSaveParams.PresId)
                        {
                            _pendingRemoteClmPlayerInfo.RemoteClmPlayer?.OnClosed();
                            _pendingRemoteClmPlayerInfo.RemoteClmPlayer = null;
                            _pendingRemoteClmPlayerInfo = null;
                            return;
                        }
                        
                        //close active presentation
                        openedPresentation.RemoteClmPlayer?.OnClosed();
                        openedPresentation.RemoteClmPlayer = null;
                    }
                    else
                    {
                        ServiceLocator.Current.GetInstance<ICallReportService>().EndPreviewMode();
                
                        //close active presentation
                        if (openedPresentation.ClmPlayer is { } clmPlayer)
                        {
                            // Remembers the closing player's window state so the next
                            // single-window launch opens the same way.
                            LastNonFullScreenWindowState = clmPlayer.LastNormalOrWindowedViewState;
                        }
                        
                        // Every non-remote player kind on the entry is closed and its slot
                        // cleared, so the IsEmpty check below can pass.
                        openedPresentation.ClmPlayerContainerPageVM?.OnCloseClmPlayer();
                        openedPresentation.ClmPlayerContainerPageVM = null;
                        openedPresentation.ClmPlayerPPT?.Close();
                        openedPresentation.ClmPlayerPPT = null;
                        openedPresentation.ClmPlayerWebsite?.Close();
                        openedPresentation.ClmPlayerWebsite = null;
                    }

                    // The entry goes only when no player slot remains; a remote player on the same
                    // entry keeps it alive.
                    if (openedPresentation.IsEmpty)
                    {
                        _openedPresentations.Remove(closeAndSaveParams.PresId);
                    }

                    // In the single-window layout the media library is shown again unless the
                    // close asked to stay.
                    if (IClmWindowingLayout.IsSingleWindow && closeAndSaveParams.IsPreventMediaLibraryNavigation == false)
                        ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>()
                            .NavigateToMediaLibrary(presentationViewModel);
                }
                else
                {
                    // An embedded find presentation is closed inside its host container.
                    if (GetFindPresentationClmPlayerInfo(closeAndSaveParams.PresId) is { } openedInfo
                        && openedInfo.ClmPlayerContainerPageVM is { } containerVm)
                    {
                        containerVm?.OnCloseFindPresentationClmPlayer();
                    }else if(SingleWindowCurrentlyOpenClmPlayerInfo is {} singleWindowOpenedInfo)
                    {
                        var player = singleWindowOpenedInfo.ClmPlayer;

                        if (player is { PresentMode: ClmPresentState.Present })
                        {
                            ClmPlayer.Utils.IPresenterView presenterView = player.PresenterView;
                            if (presenterView is { IsOpen: true })
                            {
                                ClmPlayer.ViewModel.IVMPresenterWindow vmPresenterWindow = presenterView.PresenterViewVM;
                                if (vmPresenterWindow is { IsFindPresentationClmPlayerVisible: true })
                                {
                                    var findPres = vmPresenterWindow.FindPresentationClmPlayerVM;

                                    if (findPres != null)
                                    {
                                        var pres = findPres.Pres;
                                        if (pres is not null)
                                        {
                                            if (String.Equals(pres.Id, closeAndSaveParams.PresId,
                                                    StringComparison.OrdinalIgnoreCase) ||
                                                (pres.MobileId.IsSomething() &&
                                                 String.Equals(pres.MobileId, closeAndSaveParams.PresId,
                                                     StringComparison.OrdinalIgnoreCase)))
                                            {
                                                vmPresenterWindow.OnCloseFindPresentationClmPlayer();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Recomputed after any close, because the closed player may have been the one in
                // new or edit mode.
                UpdateIsEditModePending();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// When asked, stamps the last-opened time in usage data and refreshes the library row.
        /// Media types are counted only while presenting.
        /// </summary>
        private void OnSlideChanged(string presId, string mobilePresId, string keyMessageId, string slideMediaType, ClmPresentState presentState, bool stampLastOpened)
        {
            if (stampLastOpened)
            {
                _usageDataUtils?.UpdatePresLastOpenedDateTime(presId, mobilePresId, DateTime.Now);
                updatePresData(presId);
            }
            if (presentState == ClmPresentState.Present)
            {
                AddMediaTypeViewed(presId, slideMediaType);
            }
        }

        /// <summary>
        /// Remote counterpart; it counts the media type for every slide change, whatever the
        /// present state.
        /// </summary>
        private void OnRemoteClmSlideChanged(string presId, string mobilePresId, string keyMessageId, string slideMediaType, bool stampLastOpened)
        {
            if (stampLastOpened)
            {
                _usageDataUtils?.UpdatePresLastOpenedDateTime(presId, mobilePresId, DateTime.Now);
                updatePresData(presId);
            }
            AddMediaTypeViewed(presId, slideMediaType);
        }

        /// <summary>
        /// Counts slide views per media type on the open entry. TryAdd seeds a new type with 0,
        /// then the count is incremented; for example, two video slides give "video" a count of 2.
        /// Empty arguments or no open entry do nothing.
        /// </summary>
        private void AddMediaTypeViewed(string presentationId, string slideMediaType)
        {
            try
            {
                if (string.IsNullOrEmpty(presentationId) || string.IsNullOrEmpty(slideMediaType))
                    return;

                var openedPresentation = GetOpenedClmPlayerInfo(presentationId);
                if (openedPresentation == null || openedPresentation.IsEmpty)
                    return;

                var mediaTypesViewed = openedPresentation.MediaTypesViewed ?? new Dictionary<string, int>();
                mediaTypesViewed.TryAdd(slideMediaType, 0); 
                mediaTypesViewed[slideMediaType]++;
            }
            catch (Exception exception)
            {
                _logger.Error(exception); ;
            }
        }

        private void LogMediaTypesViewed(string presentationId)
        {
            try
            {
                if (string.IsNullOrEmpty(presentationId))
                    return;

                var openedPresentation = GetOpenedClmPlayerInfo(presentationId);
                if (openedPresentation == null || openedPresentation.IsEmpty)
                    return;

                var mediaTypesViewed = openedPresentation.MediaTypesViewed;
                if (mediaTypesViewed is not null && mediaTypesViewed.Any())
                {
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception); ;
            }
        }

        /// <summary>
        /// Refreshes the last-opened date of the matching loaded presentation, using an ordinal
        /// match on PresId. The library is re-sorted only while it is sorted by the LastOpened
        /// column.
        /// </summary>
        private void updatePresData(string presId)
        {
            try
            {
                if (_allPresentations != null && !string.IsNullOrEmpty(presId))
                {
                    _allPresentations.FirstOrDefault(x => x.PresId.Equals(presId))?.RefreshLastOpenedDate();
                    var rootVM = ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>();
                    if (rootVM != null && rootVM.MediaLibraryViewModel is { SortColumn: "LastOpened" })
                    {
                        rootVM.MediaLibraryViewModel.RefreshSort();
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Forgets the cached library window, closes every player and drops the presentation list.
        /// The shared-resource flag and the Zoom state are kept.
        /// </summary>
        protected void cleanUp()
        {
            _mediaLibraryWindow = null;

            CloseAllOpenPresentations();

            _allPresentations = null;
        }

        /// <summary>
        /// Each entry is closed before the map is cleared, so no player is left open without an
        /// entry.
        /// </summary>
        private void CloseAllOpenPresentations()
        {
            _openedPresentations.Values.ForEach(x => x.Close());
            _openedPresentations.Clear();
        }

        /// <summary>
        /// Full reset: unlike CleanupPlayerInfo, it also forgets the library window and the
        /// presentation list.
        /// </summary>
        public void Reset()
        {
            cleanUp();
        }

        public void CleanupPlayerInfo()
        {
            CloseAllOpenPresentations();
        }

        /// <summary>
        /// Does nothing outside a Zoom meeting.
        /// </summary>
        public void StopSharing()
        {
            if (!IsInZoomMeeting)
            {
                return;
            }

            _zoomSdkWrapper.StopSharing();
        }

        /// <summary>
        /// The new parent call value is not used; any change rechecks every open presentation.
        /// </summary>
        private void OnCallModeParentCallChanged(MCall parentCall)
        {
            UpdateOpenPresentationsCallAvailability();
        }

        /// <summary>
        /// This method does not check whether call mode is on. It blurs every open presentation
        /// that has no player in new or edit mode and is not allowed by the call.
        /// </summary>
        private void UpdateOpenPresentationsCallAvailability()
        {
            foreach (var openedPresentation in _openedPresentations.Values)
            {
                if (openedPresentation?.ClmPlayer is { IsNewOrEditMode: true })
                {
                    // These scenarios don't use call reporting, so this should be a NO-OP.  However, they can pop into
                    // Present mode before Call Mode is enabled, and make it to Rehearse mode afterwards, which
                    // causes problems if we handle it non-destructively here.  So for these cases, just continue.
                    continue;
                }

                if (openedPresentation?.MediaLibraryPresentationViewModel is { IsAllowedByCall: true })
                {
                    // no check needed, this presentation has been assigned to call
                    continue;
                }

                MakeUnavailable4Call(openedPresentation);
            }
        }

        /// <summary>
        /// Order matters: call history is cleared and availability rechecked, then both trackers of
        /// each entry start a call session, and only then do presenting or remote players start
        /// tracking their current slide.
        /// </summary>
        private void OnCallModeStarted(CallModeStatus obj)
        {
            ServiceLocator.Current.GetInstance<ICallKeyMessageTracker>().ClearHistory();

            if (_openedPresentations == null)
            {
                return;
            }

            UpdateOpenPresentationsCallAvailability();

            foreach (var openedPresentation in _openedPresentations.Values)
            {
                //start the call session
                openedPresentation.GetKeyMessageTracker(true)?.OnCallSessionStart();
                openedPresentation.GetKeyMessageTracker(false)?.OnCallSessionStart();
            }

            foreach (var openedPresentation in _openedPresentations.Values)
            {
                //if the player is in the present mode, start viewing immediately
                if (openedPresentation.ClmPlayer != null &&
                    openedPresentation.ClmPlayer.PresentMode == ClmPresentState.Present)
                {
                    var clmPlayer = openedPresentation.ClmPlayer;
                    // A regular player starts tracking its current slide right away only while
                    // presenting; remote players always do.
                    openedPresentation.GetKeyMessageTracker(false).StartViewingNewSlide(clmPlayer.VmClmContentViewer.CLMContent.KeyMessage, clmPlayer.Pres);
                }
                else if (openedPresentation.RemoteClmPlayer != null)
                {
                    var remotePlayer = openedPresentation.RemoteClmPlayer.VMRemoteClmPlayer;
                    openedPresentation.GetKeyMessageTracker(true).StartViewingNewSlide(remotePlayer.VmClmContentViewer.CLMContent.KeyMessage, remotePlayer.Pres);
                }
            }
        }

        /// <summary>
        /// Adds the presentation to the disabled set of both trackers, pauses slide timing for all
        /// players through PauseViewingSlideEvent, and blurs the regular player with
        /// CALL_NOT_STARTED. All of this runs on the UI thread.
        /// </summary>
        private void MakeUnavailable4Call(ClmPlayerInfo openedPresentation)
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                openedPresentation.GetKeyMessageTracker(true)?.DisabledPresentations.Add(openedPresentation.MediaLibraryPresentationViewModel.PresId);
                openedPresentation.GetKeyMessageTracker(false)?.DisabledPresentations.Add(openedPresentation.MediaLibraryPresentationViewModel.PresId);

                //stop animate and media file timer
                _eventAggregator.GetEvent<PauseViewingSlideEvent>().Publish();

                //update itemisMediaUnavailable= true
                openedPresentation.ClmPlayer?.DisableCLMPlayerForBlur(ClmBlurType.CALL_NOT_STARTED, true);
            });

        }

        /// <summary>
        /// Ends the call session of each tracker in turn and clears the CALL_NOT_STARTED blur. The
        /// finally block clears the history again and publishes CallFinalWriteCompleteEvent after
        /// all awaited writes, even on the early return for a null map.
        /// </summary>
        private async void OnCallModeEnded(CallModeStatus obj)
        {
           
            try
            {
                ServiceLocator.Current.GetInstance<ICallKeyMessageTracker>().ClearHistory();

                if (_openedPresentations == null)
                {
                    return;
                }

                //make all open presentations available
                foreach (var openedPresentation in _openedPresentations.Values)
                {
                    if (openedPresentation.ClmPlayer != null)
                    {
                        // Awaited one at a time, so every session end has finished before the
                        // final-write event in the finally block is published.
                        await openedPresentation.GetKeyMessageTracker(false).OnCallSessionEnd();
                        DispatcherHelper.CheckBeginInvokeOnUi(() =>
                        {
                            openedPresentation.ClmPlayer?.ClearCLMPlayerBlur(ClmBlurType.CALL_NOT_STARTED);
                        });
                    }
                    if (openedPresentation.RemoteClmPlayer != null)
                    {
                        await openedPresentation.GetKeyMessageTracker(true).OnCallSessionEnd();
                        DispatcherHelper.CheckBeginInvokeOnUi(() =>
                        {
                            openedPresentation.RemoteClmPlayer?.VMRemoteClmPlayer?.ClearCLMPlayerBlur(ClmPlayer.ViewModel.VMRemoteClmPlayer.BlurType.CALL_NOT_STARTED);
                        });
                    }
                }
            }
            finally
            {
                //clear the call history
                ServiceLocator.Current.GetInstance<ICallKeyMessageTracker>().ClearHistory();
                _eventAggregator.GetEvent<CallFinalWriteCompleteEvent>().Publish();
            }
        }

        /// <summary>
        /// Like the call-end handler, but it ends sessions without clearing blur or history, and
        /// announces PreviewFinalWriteCompleteEvent.
        /// </summary>
        private async void OnPreviewModeEnded()
        {
            try
            {
                if (_openedPresentations == null)
                {
                    return;
                }

                foreach (var openedPresentation in _openedPresentations.Values)
                {
                    if (openedPresentation.ClmPlayer != null)
                    {
                        await openedPresentation.GetKeyMessageTracker(false).OnCallSessionEnd();
                    }
                    if (openedPresentation.RemoteClmPlayer != null)
                    {
                        await openedPresentation.GetKeyMessageTracker(true).OnCallSessionEnd();
                    }
                }
            }
            finally
            {
                _eventAggregator.GetEvent<PreviewFinalWriteCompleteEvent>().Publish();
            }
        }

        /// <summary>
        /// Records the current slide of each open regular and remote player one at a time, awaiting
        /// each write.
        /// </summary>
        public async Task RecordSlidesViewed()
        {
            foreach (var openedPresentation in _openedPresentations.Values)
            {
                if (openedPresentation.ClmPlayer != null)
                {
                    await openedPresentation.GetKeyMessageTracker(false).RecordSlideViewed();
                }
                if (openedPresentation.RemoteClmPlayer != null)
                {
                    await openedPresentation.GetKeyMessageTracker(true).RecordSlideViewed();
                }
            }
        }

        /// <summary>
        /// Maps the shared window handle to a presentation id, which is null for an unknown window,
        /// and marks sharing as started for the trackers.
        /// </summary>
        private void OnZoomSharingStartedRequest(ZoomSharingStartedArguments obj)
        {
            _zoomSharedPresentationId = GetPresentationIdByWindowId(obj.WindowId);
            _zoomSharingStatus = SharingStatus.Sharing;
            UpdateSharingStatus(_zoomSharingStatus, _zoomSharedPresentationId);
        }

        /// <summary>
        /// Only end, pause and resume are handled; other SDK states leave the stored status
        /// unchanged. Resume reuses the id kept during the pause.
        /// </summary>
        private void ZoomSharingStatusChangedRequest(ZoomSharingStatusChangedArguments obj)
        {
            if (obj.Status == SDKSharingStatus.Sharing_Self_Send_End)
            {
                _zoomSharedPresentationId = null;
                _zoomSharingStatus = SharingStatus.NotSharing;
                UpdateSharingStatus(_zoomSharingStatus);
            }
            else if (obj.Status == SDKSharingStatus.Sharing_Pause)
            {
                _zoomSharingStatus = SharingStatus.Paused;
                UpdateSharingStatus(_zoomSharingStatus);
            }
            else if (obj.Status== SDKSharingStatus.Sharing_Resume)
            {
                _zoomSharingStatus = SharingStatus.Sharing;
                UpdateSharingStatus(_zoomSharingStatus, _zoomSharedPresentationId);
            }
        }

        /// <summary>
        /// For each entry: the shared presentation's tracker becomes Sharing; on a pause, only
        /// trackers that were Sharing become Paused; every other tracker becomes NotSharing. For
        /// example, with P1 shared and P2 open, a pause makes P1 Paused and P2 NotSharing.
        /// </summary>
        private void UpdateSharingStatus(SharingStatus status, string sharedPresentationId = null)
        {
            if (_openedPresentations == null || !_openedPresentations.Any())
            {
                return;
            }

            foreach (var pair in _openedPresentations.Values)
            {
                if (status == SharingStatus.Sharing && !string.IsNullOrEmpty(sharedPresentationId) &&
                    pair.ClmPlayer?.Pres?.Id == sharedPresentationId)
                {
                    // update current presentation if sharing
                    pair.ClmPlayer?.GetKeyMessageTracker()?.UpdateZoomSharingStatus(SharingStatus.Sharing);
                }
                else if (status == SharingStatus.Paused &&
                         pair?.GetKeyMessageTracker(false)?.CurrentSharingStatus == SharingStatus.Sharing)
                {
                    // update only previous presentation if still sharing
                    pair.ClmPlayer?.GetKeyMessageTracker()?.UpdateZoomSharingStatus(SharingStatus.Paused);
                }
                else
                {
                    pair.ClmPlayer?.GetKeyMessageTracker()?.UpdateZoomSharingStatus(SharingStatus.NotSharing);
                }
            }
        }

        /// <summary>
        /// Acts only while a presentation is shared and its tracker exists. Leaving present mode
        /// stops the Zoom share; entering present mode while sharing marks the tracker as Sharing
        /// again.
        /// </summary>
        private void OnClmPlayerPresentStateChanged(ClmPlayerWindowInfo window)
        {
            if (string.IsNullOrEmpty(_zoomSharedPresentationId))
            {
                return;
            }

            var tracker = GetOpenedClmPlayerInfo(_zoomSharedPresentationId)?.GetKeyMessageTracker(false);
            if (tracker == null)
            {
                return;
            }

            if (window.PresentMode == CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE)
            {
                StopSharing();
            }
            else if (window.PresentMode != CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE && _zoomSharingStatus == SharingStatus.Sharing)
            {
                tracker.UpdateZoomSharingStatus(SharingStatus.Sharing);
            }
        }

        /// <summary>
        /// Scans the open entries for the regular player whose parent window has this handle and
        /// returns the dictionary key. A zero handle, no match or any exception during the scan
        /// gives null.
        /// </summary>
        private string GetPresentationIdByWindowId(IntPtr windowId)
        {
            if (windowId == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                foreach (var pair in _openedPresentations)
                {
                    if (pair.Value.ClmPlayer.ParentWindow.WindowHandle == windowId)
                    {
                        return pair.Key;
                    }
                }
            }
            catch
            {
                // ignore
            }

            return null;
        }

        /// <summary>
        /// Keeps the map keyed by the saved id. For example, an entry stored under "M1" whose
        /// Presentation.Id is now "P1" is re-added under "P1". It then refreshes usage data, the
        /// custom presentation and the media library copy.
        /// </summary>
        private void OnPresentationSaved(string presId)
        {
            if (string.IsNullOrWhiteSpace(presId)) return;

            var openedPresentation = GetOpenedClmPlayerInfo(presId);

            if (openedPresentation is null || openedPresentation.IsEmpty) return;

            if (!_openedPresentations.ContainsKey(presId))
            {
                foreach (var pair in _openedPresentations)
                {
                    if (pair.Value.Presentation.Id == presId)
                    {
                        _openedPresentations.Remove(pair.Key);
                        _openedPresentations.Add(presId, openedPresentation);
                        break;
                    }
                }
            }

            // The last-opened stamp and the library refresh happen only when the document model is
            // enabled.
            var isClmDocModelEnable = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();

            if (isClmDocModelEnable)
            {
                _usageDataUtils?.UpdatePresLastOpenedDateTime(presId, openedPresentation.ClmPlayer?.Pres?.MobileId, DateTime.Now);
            }

            openedPresentation.MediaLibraryPresentationViewModel.RefreshCustomPresentation(presId);

            // If this pres is open on media library also refresh it
            _eventAggregator.GetEvent<UpdateCustomPresentationInMediaLibraryEvent>()
                .Publish(openedPresentation.MediaLibraryPresentationViewModel);

            if (isClmDocModelEnable)
            {
                updatePresData(presId);
            }
        }

        /// <summary>
        /// The regular player stays open but is blurred as unavailable, while PPT and website
        /// players are closed. Remote players and the entry itself are left as they are.
        /// </summary>
        public void CloseOrDisableClmPlayer(IMediaLibraryClmPresentationViewModel pres)
        {
            if (String.IsNullOrWhiteSpace(pres?.PresId)) return;

            var openedPresentation = GetOpenedClmPlayerInfo(pres.PresId, pres.Presentation.MobileId);
            if (openedPresentation is not null && !openedPresentation.IsEmpty)
            {
                openedPresentation.ClmPlayer?.DisableCLMPlayerForBlur(ClmBlurType.PRESENTATION_UNAVAILABLE, true);
                openedPresentation.ClmPlayerPPT?.Close();
                openedPresentation.ClmPlayerWebsite?.Close();
            }
        }

        /// <summary>
        /// Returns true when the caller may go on and false to stop. With no open entries or no
        /// unsaved changes it returns true without asking. Otherwise a prompt with the count is
        /// shown: Primary walks the players with changes, Secondary returns true, and None
        /// (ContentDialog closed without either button) returns false.
        /// </summary>
        public async Task<bool> CheckForUnsavedChanges(bool isAppQuitting, bool hideCancel)
        {
            if (_openedPresentations == null || _openedPresentations.Count == 0)
            {
                return true;
            }

            var clmPlayersWithChanges = 0;
            foreach (var value in _openedPresentations.Values)
            {
                if (value.IsTherePendingUnsavedChanges)
                {
                    clmPlayersWithChanges++;
                }
            }

            if (clmPlayersWithChanges == 0)
            {
                return true;
            }

            var message = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REVIEW_BEFORE_UPDATE,
                MessageCatalogConstants.MSG_CAT_CLM,
                "You have {0} presentations with unsaved changes. Review before applying updates?");
            if (isAppQuitting)
            {
                message = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REVIEW_BEFORE_QUITTING,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "You have {0} presentations with unsaved changes. Review before quitting?");
            }

            // hideCancel builds a two-button prompt; otherwise the prompt carries a Cancel option
            // as well. The formatted message fills {0} with the count, so 2 players read "You have
            // 2 presentations with unsaved changes...".
            var userPrompt = hideCancel ? new UserPromptInfo(
                string.Format(message, clmPlayersWithChanges),
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REVIEW_CHANGES_LOST,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "If you don't review your presentations, all your changes will be lost."),
                //not call CrmConstant.NODETEXT_CANCEL because not show button cancel
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DISCARD_CHANGES,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "Discard Changes"),
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REVIEW_CHANGES,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "Review Changes...")
            ) : new UserPromptInfo(
                string.Format(message, clmPlayersWithChanges),
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REVIEW_CHANGES_LOST,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "If you don't review your presentations, all your changes will be lost."),
                _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Cancel"),
                null,
                null,
                true,
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REVIEW_CHANGES,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "Review Changes..."),
                null,
                null,
                true,
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DISCARD_CHANGES,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "Discard Changes"),
                null,
                null
            );

            // The two-button prompt uses the extra-small dialog, the fuller one the small dialog.
            var dialogSize = hideCancel ? DialogSize.XTraSmall : DialogSize.Small;
            var result = await ((IWindowService)ServiceLocator.Current.GetInstance<ICrmWindowProvider>()).ShowUserPromptWindow(userPrompt, dialogSize);
            switch (result)
            {
                case ContentDialogResult.Primary:
                    {
                        //open the most recent clm with unsaved changes
                        bool pendingChanges = true;
                        //get a clmplayer with unsaved changes until there are no more
                        while (pendingChanges)
                        {
                            // Each pass takes the most recently opened entry that still has
                            // changes. The loop ends only when a player's own check clears its
                            // pending flag or returns false.
                            var currentClMPlayer = _openedPresentations.Values.OrderByDescending(t => t.MediaLibraryPresentationViewModel.LastOpened)
                                .FirstOrDefault(x => x.IsTherePendingUnsavedChanges);
                            if (currentClMPlayer == null)
                            {
                                pendingChanges = false;
                                break;
                            }

                            // Each player's own check receives the opposite of hideCancel; a false
                            // from any player aborts the whole operation.
                            var result2 = await currentClMPlayer.ClmPlayer.CheckForUnsavedChanges(true, !hideCancel);
                            if (result2 == false)
                            {
                                return false;
                            }
                        }

                        break;
                    }
                case ContentDialogResult.Secondary:
                    return true;
                case ContentDialogResult.None:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks names of open presentations only, ignoring case; with no map every name counts as
        /// unique.
        /// </summary>
        public bool IsUniqueName(string presName)
        {
            if (_openedPresentations != null)
            {
                if (_openedPresentations.Values.Any(x => x.MediaLibraryPresentationViewModel.Name.Equals(presName, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes the window currently shared by the meeting service to every open regular player;
        /// any exception is logged.
        /// </summary>
        public void ScreenSharingChanged(bool isSharingScreen)
        {
            try
            {
                if (_openedPresentations != null)
                {
                    var engageService = ServiceLocator.Current.GetInstance<IEngageService>();
                    var sharedWindowId = engageService.GetSharedWindowId();
                    foreach (var openedPresentation in _openedPresentations.Values)
                    {
                        openedPresentation.ClmPlayer.OnScreenSharingChanged(isSharingScreen, sharedWindowId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Retrieves the presentation state of the originating presentation, if this is for a subpres and the original
        /// presentation is still open.
        /// </summary>
        private bool GetOriginatingPresentationState(GoToSlideParameters goToParams, out ClmInitialWindowedState windowedState, out ClmInitialPresenterViewState presenterViewState)
        {
            // Both outputs start as Default. When the originating entry is open, the windowed flag
            // maps to Windowed or Fullscreen and the presenter view to Open or DoNotOpen.
            windowedState = ClmInitialWindowedState.Default;
            presenterViewState = ClmInitialPresenterViewState.Default;

            if (goToParams != null)
            {
                var openedPresentation = GetOpenedClmPlayerInfo(goToParams.OriginatingPresId);
                if (openedPresentation != null)
                {
                    var player = openedPresentation.ClmPlayer;
                    windowedState = player.IsSlideshowWindowed
                        ? ClmInitialWindowedState.Windowed
                        : ClmInitialWindowedState.Fullscreen;
                    presenterViewState = player.PresenterView.IsOpen
                        ? ClmInitialPresenterViewState.Open
                        : ClmInitialPresenterViewState.DoNotOpen;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If media injection is required for sharing and the CLM player containing the mentioned
        /// presentation is open, then this ensures that the media has been injected, loged, 
        /// and the keymessage tracker is updated with the new file CRC.
        /// This MUST be awaited before calling StartSharing in the meeting wrapper.
        /// </summary>
        /// <param name="windowId">A pointer to the HWND of the window containing the CLM content</param>
        /// <returns>true if there was no exception in preparing the content for share</returns>
        public async Task<bool> PreparePresentationForRemoteMeetingShare(IntPtr windowId)
        {
            try
            {
                // An unknown window or blank id returns true, since there is nothing to prepare. A
                // found id with no open entry returns false, and an exception is logged and
                // returns false.
                var presId = GetPresentationIdByWindowId(windowId);

                if (!string.IsNullOrWhiteSpace(presId))
                {
                    var openedPresentation = GetOpenedClmPlayerInfo(presId);
                    return openedPresentation is not null &&
                           await openedPresentation.ClmPlayer.PrepareForRemoteMeetingShare();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Polls every 100 ms for up to 2000 ms until the content viewer exists; for example, a
        /// viewer created after 350 ms is seen on the fourth poll. If it is still missing
        /// afterwards, the key message list is null and nothing happens.
        /// </summary>
        public async Task ClmPlayerGoToSlide(IMediaLibraryClmPresentationViewModel selectedPresentation, string keyMsgMediaFileName)
        {
            var clmPlayer = GetOpenedClmPlayerInfo(selectedPresentation.PresId);

            if (clmPlayer != null && !clmPlayer.IsEmpty)
            {
                const int presentationContentViewerWaitTime = 2000;//ms
                if (clmPlayer.ClmPlayer?.VmClmContentViewer is null)
                {
                    var waitStart = DateTime.UtcNow;

                    while (clmPlayer.ClmPlayer?.VmClmContentViewer is null &&
                           DateTime.UtcNow - waitStart < TimeSpan.FromMilliseconds(presentationContentViewerWaitTime))
                    {
                        await Task.Delay(100);
                    }
                }

                // The target is named by media file name and presentation id, which
                // getGotoSlideIndex resolves against the viewer's slides.
                var gotoSlideParams = new ClmPlayer.ViewModel.VMTortenexApi.GotoSlideParams(ClmPlayer.ViewModel.VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlide)
                {
                    KeyMessage = keyMsgMediaFileName,
                    PresentationId = selectedPresentation.Presentation.PresentationId
                };

                var keyMessages = clmPlayer.ClmPlayer?.VmClmContentViewer?.ContentItems?.Select(x => x.KeyMessage).ToList();
                if (keyMessages != null)
                {
                    var presentationIndex = clmPlayer.ClmPlayer?.VmClmContentViewer.getGotoSlideIndex(gotoSlideParams, keyMessages);
                    // A null index compares as false, so it goes to the error branch like a
                    // negative one, which logs the problem and uploads it as a call-reporting
                    // failure.
                    if (presentationIndex >= 0)
                    {
                        clmPlayer.ClmPlayer?.VmClmContentViewer?.GoToSlide(gotoSlideParams);
                    }
                    else
                    {
                        IEngageLogUploadService logUploadService = ServiceLocator.Current.GetInstance<IEngageLogUploadService>();
                        var message = $"Invalid keyMsgMediaFileName '{keyMsgMediaFileName}' in presId '{selectedPresentation.Presentation.PresentationId}'";
                        _logger.Error(message);
                        logUploadService.UploadLog(EngageLogMessageType.CallReporting_Failure, message);
                    }
                }
            }
        }

        /// <summary>
        /// Public entry by view model; nothing happens when the presentation is not open.
        /// </summary>
        public void MakeUnavailable4Call(IMediaLibraryClmPresentationViewModel selectedPresentation)
        {
            var openedPresentation = GetOpenedClmPlayerInfo(selectedPresentation.PresId);

            if (openedPresentation != null)
            {
                MakeUnavailable4Call(openedPresentation);
            }
        }

        private void OnClmPlayerEditModeChanged(ClmPlayerEditModeInfo info)
        {
            // The pending flag is recomputed first, whatever edit mode the event reports.
            UpdateIsEditModePending();

            // when switching to edit mode + finding a different presentation
            // we need to block call mode until the next presentation is launched
            // at this point, the parent presentation's pres wont be part of the mcl any longer
            // so the edit mode attribute will be None
            // to make sure call mode resumes as expected, check enable changes availability again
            if (info.EditMode == ClmPlayerEditMode.None)
            {
                UpdateOpenPresentationsCallAvailability();
            }
        }

        private void UpdateIsEditModePending()
        {
            // True when any entry's regular player is new or in edit mode.
            IsEditModePending = _openedPresentations.Values.Any(static x => x.ClmPlayer is { IsNewOrEditMode: true });
        }

        /// <summary>
        /// Stops at the first entry showing the account selector. With doSwitch set it also
        /// activates that entry through the library window's UI dispatcher at low priority.
        /// </summary>
        public bool CheckIfShowingAccountSelector(bool doSwitch)
        {
            foreach (var value in _openedPresentations.Values)
            {
                if (value.IsShowingAccountSelector())
                {
                    if (doSwitch) { MediaLibraryWindow.ForceOnUILow(value.Activate); }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same walk as the account selector check, for any popup open in present mode.
        /// </summary>
        public bool CheckIfAnyPopupIsOpenInPresentMode(bool doSwitch)
        {
            foreach (var value in _openedPresentations.Values)
            {
                if (value.IsShowingAnyPopupInPresentMode())
                {
                    if (doSwitch) { MediaLibraryWindow.ForceOnUILow(value.Activate); }
                    return true;
                }
            }
            return false;
        }
    }
}
