/*
 * Drives one presentation viewer. It turns a presentation's slides into content items, tracks the
 * shown one by ContentIndex, and sends next, previous, go-to, back-to-last and presenter-view
 * requests into sub-presentations, back to their parent, or to other presentations. Slides within
 * this viewer are shown through navigateToIndex, which sets CLMContent, stamps the view start
 * time, reports to the key-message tracker and raises NewSlide and SlideChanged. Inside a
 * sub-presentation, _isSubPres and _parentPres remember the way back, unviewed slides are
 * required, and a timer keeps navigation disabled until the minimum viewing time has passed. A
 * history of presentation id and slide index pairs feeds GoToLastSlide; it is filled only in
 * Present mode and not while a SkipLastSlideUpdateLock scope is open.
 */
using ClmPlayer.Browser;
using ClmPlayer.Factory;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using Metadata;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using NLog;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;

namespace ClmPlayer.ViewModel
{
    public class VMClmContentViewer : VMBase, IViewedSubpresentations
    {
        /// <summary>
        /// Capacity passed to the history stack of earlier positions that GoToLastSlide returns to.
        /// </summary>
        private const int LAST_VIEWED_SLIDES_MAX = 10;

        #region Members
        public FrameworkElement ContentViewerPresenter { get; set; }
        /// <summary>
        /// Raised with null sender and null args at the end of every successful navigateToIndex.
        /// </summary>
        public RoutedEventHandler SlideChanged;
        /// <summary>
        /// Invoked with the sub-presentation and true when one is entered, and with the parent and
        /// false when GoToParentPres returns to it.
        /// </summary>
        public PresentationChangedDelegate PresentationChanged;
        public ClmPlayerWebBrowser WebBrowser { get; private set; }
        /// <summary>
        /// When set, applied to a presentation found by id before it is handed to GoToPresentation,
        /// both from GoToLastSlide and from getPresentationToGoTo; when null the presentation is
        /// used as found.
        /// </summary>
        public Func<LogicalPresentation, LogicalPresentation> PrepPresFunction { get; set; }
        public VMClmPlayer ClmPlayer { get { return _clmPlayer; } }
        public Func<LogicalPresentation, IEnumerable<LogicalPresentation>> PrepSubPresFunction { get; set; }
        /// <summary>
        /// Never set to true in this class; slideChangedUpdate resets it to false about one second
        /// after every slide change.
        /// </summary>
        public bool AlreadySwiped;
        private bool _isClmContentViewerVisible = true;
        VMClmPlayer _clmPlayer;
        #endregion

        #region Constructors
        /// <summary>
        /// Stores the collaborators and subscribes to aggregator events, but builds no items:
        /// ContentItems stays null until PresentMode, UpdatePresentation, a sub-presentation change
        /// or a SlidesChangedEvent builds it. ContentIndex is set to startingIndex without showing
        /// anything.
        /// </summary>
        public VMClmContentViewer(LogicalPresentation pres, int startingIndex, IEnumerable<LogicalPresentation> subPresentations, IEnumerable<LogicalKeyMessage> sharedResourceKeyMsgs, IKeyMessageTracker slideManager, IEnumerable<LogicalPresentation> allPresentations,
                                  Tortenex.CrmDesktop.Common.Interfaces.Services.IFileSystemService fileSystemService, ILogUtils logUtils, IMultiProductPresentationsHelper multiProductPresentationHelper,
                                  IPresentModeNavigationControls presentModeNaviControls, VMClmPlayer clmPlayer, IEventAggregator eventAggregator, IMinSlideViewingDuration slideViewingDuration)
        {
            _presentMode = ClmPresentState.Normal;

            _keyMessageTracker = slideManager;
            this.Pres = pres;
            _logUtils = logUtils;
            _fileSystemService = fileSystemService;
            this._presentModeNaviControls = presentModeNaviControls;
            _clmPlayer = clmPlayer;
            _eventAggregator = eventAggregator;
            _slideViewingDuration = slideViewingDuration;

            ContentIndex = startingIndex;
            // Read once here with a default of "0"; a later change of the setting does not reach
            // this instance.
            SwipeSensitivity = SeltaVo.Settings.TortenexSettings.GetTextWithDefault("swipe_sensitivity__v", "0", "multichannel_settings__v");

            _stackLastSlides = new LimitedCapacityStack<LastSlide>(LAST_VIEWED_SLIDES_MAX);

            // Null lists become empty ones, so the Contains and FirstOrDefault lookups on them
            // later do not meet a null collection.
            if (subPresentations == null) { subPresentations = new List<LogicalPresentation>(); }
            if (allPresentations == null) { allPresentations = new List<LogicalPresentation>(); }
            _subPresentations = subPresentations;
            _allPresentations = allPresentations;
            _sharedResourceKeyMsgs = sharedResourceKeyMsgs;

            _multiProductPresentationHelper = multiProductPresentationHelper;
            // Placeholder that Content returns while CLMContent is null; built with no slide and
            // the mode at construction time, which is Normal.
            NoSlidesContent = new VmContentItem(null, null, _fileSystemService, PresentMode) { IsEmptyNoSlides = true };
            NoSlidesContent.NoSlidesZeroDataStateVM.IsNoSlidesState = true;
            // Unsubscribing first keeps OnPauseViewingSlideEvent from being registered twice on
            // this event.
            _eventAggregator.GetEvent<PauseViewingSlideEvent>().Unsubscribe(OnPauseViewingSlideEvent);
            _eventAggregator.GetEvent<PauseViewingSlideEvent>().Subscribe(OnPauseViewingSlideEvent);
            _eventAggregator.GetEvent<SlidesChangedEvent>().Subscribe(OnSlidesChangedEvent);
            _eventAggregator.GetEvent<SlideHiddenStateChangedEvent>().Subscribe(OnSlideHiddenStateChanged);
            // Every new CurrentSlideStartViewTime, set in navigateToIndex, reruns
            // OnCurrentSlideStart on the UI thread, where its DispatcherTimer is created.
            // WhenAnyValue also emits the current value on subscription, so it runs once right
            // after construction too, when _isSubPres is still false.
            this.WhenAnyValue(x => x.CurrentSlideStartViewTime).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => { OnCurrentSlideStart(); });
        }

        /// <summary>
        /// Locks navigation for the minimum viewing time whenever a slide of an unfinished
        /// sub-presentation starts. Outside a sub-presentation, or once all its items are viewed,
        /// navigation simply stays enabled. Any running timer is stopped first, so at most one can
        /// fire.
        /// </summary>
        private void OnCurrentSlideStart()
        {
            IsNavigationDisabled = false;
            if (!_isSubPres || isAllSubPresSlidesViewed())
            {
                return;
            }

            IsNavigationDisabled = true;
            StopCurrentSlideDurationTimer();
            _currentSlideDurationTimer = new Microsoft.UI.Xaml.DispatcherTimer();
            // MinDurationTimeout is read as seconds; for example a value of 5 keeps
            // IsNavigationDisabled true for 5 seconds after the slide starts.
            _currentSlideDurationTimer.Interval = TimeSpan.FromSeconds(_slideViewingDuration.MinDurationTimeout);
            _currentSlideDurationTimer.Tick += OnSlideMinDuration;
            _currentSlideDurationTimer.Start();
        }

        /// <summary>
        /// One-shot tick: the timer is stopped and released before navigation is enabled again.
        /// </summary>
        private void OnSlideMinDuration(object sender, object o)
        {
            StopCurrentSlideDurationTimer();
            IsNavigationDisabled = false;
        }

        /// <summary>
        /// Detaching the handler as well as stopping means a released timer can no longer call
        /// OnSlideMinDuration.
        /// </summary>
        private void StopCurrentSlideDurationTimer()
        {
            if (_currentSlideDurationTimer != null)
            {
                _currentSlideDurationTimer.Stop();
                _currentSlideDurationTimer.Tick -= OnSlideMinDuration;
                _currentSlideDurationTimer = null;
            }
        }

        /// <summary>
        /// Rebuilds the item list only when the event names this presentation; ContentIndex and
        /// CLMContent are not touched here.
        /// </summary>
        private void OnSlidesChangedEvent(string presId)
        {
            if (this.Pres.Id.Equals(presId))
            {
                buildContentItems(_pres);
            }
        }

        /// <summary>
        /// A hidden-state change only affects which neighbours are reachable, so bindings re-read
        /// the next and previous flags and no items are rebuilt.
        /// </summary>
        private void OnSlideHiddenStateChanged(string presId)
        {
            if (this.Pres?.Id == presId)
            {
                this.RaisePropertyChanged(nameof(IsNextEnabled));
                this.RaisePropertyChanged(nameof(IsPrevEnabled));
            }
        }

        /// <summary>
        /// Replaces only the sub-presentation list, turning null into an empty list.
        /// </summary>
        public void UpdateSubPresentations(IEnumerable<LogicalPresentation> subPresentations)
        {
            _subPresentations = subPresentations ?? new List<LogicalPresentation>();
        }

        /// <summary>
        /// Replaces the lists used by later lookups and item builds; ContentItems already built are
        /// not rebuilt here.
        /// </summary>
        public void UpdataData(IEnumerable<LogicalKeyMessage> sharedResourceKeyMsgs, IEnumerable<LogicalPresentation> subPresentations, IEnumerable<LogicalPresentation> allPresentations)
        {
            if (subPresentations == null) { subPresentations = new List<LogicalPresentation>(); }
            if (allPresentations == null) { allPresentations = new List<LogicalPresentation>(); }
            _subPresentations = subPresentations;
            _allPresentations = allPresentations;
            _sharedResourceKeyMsgs = sharedResourceKeyMsgs;
        }

        /// <summary>
        /// Aggregator handler that pauses timing of the shown slide in the key-message tracker.
        /// </summary>
        private void OnPauseViewingSlideEvent()
        {
            PauseViewingSlide();
        }

        #endregion
        /// <summary>
        /// Creates the shared web browser, gives it an API object wired to this viewer and
        /// initializes it; any exception is logged, not thrown. Items built before this call
        /// receive a null WebBrowser in their Init.
        /// </summary>
        public void InitBrowser()
        {
            try
            {
                // If no browser is created, TortenexApi is left unset and Init is never called.
                // Html content then has no browser behind it.
                WebBrowser = BrowserFactory.GetBrowser(Logger, _fileSystemService, _presentModeNaviControls);
                if (WebBrowser == null)
                {
                    Logger.Error("Unable to init browser");
                    return;
                }
                // If building the API object fails, null is assigned here and Init still runs.
                WebBrowser.TortenexApi = getTortenexApiVm(new BrowserUtils(WebBrowser, _logUtils));
                WebBrowser.Init();
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Resolves its services from the service locator and builds the API object, whose next,
        /// previous and go-to delegates call this viewer's GoToNextSlide, GoToPrevSlide and
        /// GoToSlide, so API navigation passes the same checks as every other caller. Any failure
        /// is logged and yields null.
        /// </summary>
        private VMTortenexApi getTortenexApiVm(BrowserUtils browserUtils)
        {
            try
            {
                var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
                // DataUtils gets method references rather than values, so it reads the
                // presentation, key message and content kind current at call time, not at
                // creation.
                DataUtils dataUtils = new DataUtils(this.SessionId, this.ServerUrl, getCurrentPresentation, getCurrentKeyMessage, isLegacyCRMContent, isVaultCRMContent);
                var vaultDataServiceFactory = CommonServiceLocator.ServiceLocator.Current.GetInstance<IVaultDataServiceFactory>();
                var localSfdcMetadataService = CommonServiceLocator.ServiceLocator.Current.GetInstance<LocalSfdcDataService>();
                var localSfdcDataService = CommonServiceLocator.ServiceLocator.Current.GetInstance<LocalSfdcDataService>();
                var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
                var databaseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseService>();
                // The product service is created with the call id current when the browser is set
                // up.
                var productTabService = ProductServiceFactory.GetProductService(databaseService.MainDbConn, callReportService.CallId); 
                var processWrapper = CommonServiceLocator.ServiceLocator.Current.GetInstance<IProcessWrapper>();
                var logUploadService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEngageLogUploadService>();
                var ccmTranslator = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICcmTranslator>();
                
                VMTortenexApi newTortenexApi = new VMTortenexApi(logUploadService, browserUtils, dataUtils, localSfdcMetadataService, localSfdcDataService, databaseService, productTabService, metadataProvider, processWrapper, ccmTranslator);
                newTortenexApi.GoToNextSlide = new VMTortenexApi.GoToNextSlideDelegate(GoToNextSlide);
                newTortenexApi.GoToPrevSlide = new VMTortenexApi.GoToPrevSlideDelegate(GoToPrevSlide);
                newTortenexApi.GoToSlide = new VMTortenexApi.GoToSlideDelegate(GoToSlide);

                return newTortenexApi;
            }
            catch (Exception ex)
            {
                _logUtils.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// True when the current key message is Vault content itself, or when it names a shared
        /// resource whose key message, matched by id ignoring case, is Vault content. No current
        /// key message gives false.
        /// </summary>
        private bool isVaultCRMContent()
        {
            if (this.CurrentKeyMessage != null)
            {
                if (this.CurrentKeyMessage.IsVaultCLMContent)
                {
                    return true;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(this.CurrentKeyMessage.SharedResource))
                    {
                        var srKeyMsg = _sharedResourceKeyMsgs.FirstOrDefault(x => x.KeyMessageId.Equals(this.CurrentKeyMessage.SharedResource, StringComparison.CurrentCultureIgnoreCase));
                        if (srKeyMsg != null && srKeyMsg.IsVaultCLMContent)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup as isVaultCRMContent, applied to the legacy content flag.
        /// </summary>
        private bool isLegacyCRMContent()
        {
            if (this.CurrentKeyMessage != null)
            {
                if (this.CurrentKeyMessage.IsLegacyCLMContent)
                {
                    return true;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(this.CurrentKeyMessage.SharedResource))
                    {
                        var srKeyMsg = _sharedResourceKeyMsgs.FirstOrDefault(x => x.KeyMessageId.Equals(this.CurrentKeyMessage.SharedResource, StringComparison.CurrentCultureIgnoreCase));
                        if (srKeyMsg != null && srKeyMsg.IsLegacyCLMContent)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Passed to DataUtils as a delegate, so each read returns the presentation shown at that
        /// moment, a sub-presentation while one is open.
        /// </summary>
        private LogicalPresentation getCurrentPresentation()
        {
            return this.Pres;
        }

        private LogicalKeyMessage getCurrentKeyMessage()
        {
            return this.CurrentKeyMessage;
        }

        #region Properties
        public string SessionId { get; set; }
        public string ServerUrl { get; set; }
        /// <summary>
        /// Setting swaps the shown item: the old item is deactivated with the new one passed in,
        /// the new one is activated, both CLMContent and Content notify, and zoom is wired to the
        /// new item. Null, as ResetContent sets, makes Content fall back to NoSlidesContent.
        /// </summary>
        public VmContentItem CLMContent
        {
            get
            {
                return _cLMContent;
            }
            set
            {
                if (_cLMContent != null)
                {
                    _cLMContent.DeActivate(value);
                }

                if (value != null)
                {
                    value.Activate();
                }
                _cLMContent = value;
                OnPropertyChanged("CLMContent");
                OnPropertyChanged("Content");
				// These run after the field is assigned because both helpers read CLMContent.
				InitZoomAndPan();
                InitZoomUtils();
                
            }
        }

        private void InitZoomAndPan()
        {
            CLMContent?.InitZoomAndPan(this.ZoomAndPanCtrl);
        }

        /// <summary>
        /// Only Html items get zoom utilities, built over the shared WebBrowser; for other media
        /// ZoomUtils keeps its previous value.
        /// </summary>
        private void InitZoomUtils()
        {
            if (CLMContent!=null && CLMContent.GetMediaType() == MEDIA_TYPE.Html)
            {
                ZoomUtils = new HtmlZoomUtils(WebBrowser);
                CLMContent?.InitZoom(ZoomUtils);
            }
        }

        /// <summary>
        /// The current item, or the no-slides placeholder when none is set; null only after CleanUp
        /// has cleared both.
        /// </summary>
        public VmContentItem Content
        {
            get
            {
                if (_cLMContent != null)
                    return _cLMContent;

                return NoSlidesContent;
            }
        }

        /// <summary>
        /// content to display when a sub-pres does not yet have any slides
        /// </summary>
        public VmContentItem NoSlidesContent { get; private set; }
        /// <summary>
        /// Back-to-last is offered only when history exists and not inside a sub-presentation that
        /// is not yet viewed.
        /// </summary>
        public bool IsLastEnabled
        {
            get { return _stackLastSlides != null && _stackLastSlides.Count > 0 && !IsLastSlideDisabledForSubPres; }
        }
        /// <summary>
        /// True inside a sub-presentation that the tracker does not report as viewed;
        /// UpdateLastSlide also stops recording history while it holds.
        /// </summary>
        public bool IsLastSlideDisabledForSubPres
        {
            get { return IsSubPres && _pres != null && !IsSubPresViewed(_pres.Id); }
        }
        /// <summary>
        /// True when any item after ContentIndex is not hidden; for example with 4 items,
        /// ContentIndex 1 and items 2 and 3 hidden it is false.
        /// </summary>
        public bool IsNextEnabled
        {
            get
            {
                if (ContentItems != null)
                    return ContentItems.Skip(ContentIndex + 1).Any(x => !x.IsHidden);

                return false;
            }
        }
        /// <summary>
        /// Always false inside a sub-presentation. At the parent level, ContentIndex 2 with item 0
        /// hidden and item 1 visible gives true.
        /// </summary>
        public bool IsPrevEnabled
        {
            get
            {
                if (!_isSubPres && ContentItems != null)
                    return ContentItems.Take(ContentIndex).Any(x => !x.IsHidden);

                return false;
            }
        }
        public bool IsSubPres
        {
            get
            {
                return _isSubPres;
            }
        }
        public LogicalPresentation Pres
        {
            get { return _pres; }
            set
            {
                SetProperty(ref _pres, value);
            }
        }
        /// <summary>
        /// Key message of the item at ContentIndex, or null when the index is out of range; it
        /// needs ContentItems to be built first.
        /// </summary>
        public LogicalKeyMessage CurrentKeyMessage
        {
            get { return ContentItems.ElementAtOrDefault(ContentIndex)?.KeyMessage; }
        }
        /// <summary>
        /// A mode switch clears history and saved rotations and resets the browser. It then either
        /// leaves an open sub-presentation when going back to Normal, or rebuilds the items and
        /// shows a slide. While Pres is null the setter returns early and not even the mode
        /// changes.
        /// </summary>
        public ClmPresentState PresentMode
        {
            get
            {
                return _presentMode;
            }
            set
            {

                try
                {
                    // Inside this scope the navigation below neither records history nor marks
                    // slides viewed, so the history just cleared stays empty.
                    using (var _ = new SkipLastSlideUpdateLock())
                    {
                        if (this._pres == null)
                        {
                            return;
                        }
                        _presentMode = value;
                        _keyMessageTracker.PresentMode = value;
                        _stackLastSlides.Clear();
                        // The map is emptied, but buildContentItems below refills it from the old
                        // items when every one of them was in Present mode; AddSlide restores
                        // rotations only into Present-mode items.
                        _contentItemsRotation.Clear();

                        if (WebBrowser != null)
                        {
                            // The browser is sent a null url with Unknown media before it receives
                            // the new mode.
                            WebBrowser.NavigateToUrl(null, MEDIA_TYPE.Unknown);
                            WebBrowser.PresentMode = value;
                        }

                        // Going back to Normal from inside a sub-presentation returns to the
                        // parent at the slide that opened it, instead of rebuilding the
                        // sub-presentation.
                        if(_isSubPres && value == ClmPresentState.Normal)
                        {
                            GoToParentPres();
                        }
                        else
                        {
                            buildContentItems(this._pres);
                            // _isSubPres is recomputed from _parentPres after the rebuild, so it
                            // stays true while a parent is remembered.
                            _keyMessageTracker.InitViewedSubpresentations(_subPresentations);
                            this._isSubPres = _parentPres != null;

                            // A negative ContentIndex is clamped to 0 before it is used.
                            if (this.ContentIndex < 0)
                                this.ContentIndex = 0;

                            // A hidden slide cannot be shown in Present mode, so the index moves
                            // to the first visible item at or after it, wrapping to the start;
                            // with item 0 visible, items 1 and 2 hidden and ContentIndex 1, it
                            // becomes 0.
                            if (value == ClmPresentState.Present)
                            {
                                FindPresentModeVisibleIndex(this.ContentIndex, out int firstVisibleSlideIdx);
                                this.ContentIndex = firstVisibleSlideIdx;
                            }

                            // This may open a sub-presentation instead, when the item links one
                            // that is not yet viewed.
                            GoToSlide(this.ContentIndex);
                        }

                        this.OnPropertyChanged("PresentMode");
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Returns true with the index to show, keeping startingIndex when its item is visible or
        /// out of range. Returns false with the index unchanged when the list is empty or every
        /// item is hidden.
        /// </summary>
        private bool FindPresentModeVisibleIndex(int startingIndex, out int firstVisibleIndex)
        {
            firstVisibleIndex = startingIndex;
            var contentItemsCollection = ContentItems;
            if (contentItemsCollection == null || contentItemsCollection.Count == 0)
            {
                return false;
            }
            if (this.ContentItems.All(x => x.IsHidden))
            {
                return false;
            }

            if (startingIndex >= 0 && startingIndex < ContentItems.Count && ContentItems[startingIndex].IsHidden)
            {
                int indexFound = ContentItems.FindIndex(startingIndex, (VmContentItem x) => { return !x.IsHidden; });
                if (indexFound < 0)
                {
                    indexFound = ContentItems.FindIndex(0, (VmContentItem x) => { return !x.IsHidden; });
                }
                if (indexFound >= 0)
                {
                    firstVisibleIndex = indexFound;
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        public bool IsClmContentViewerVisible
        {
            get
            {
                return _isClmContentViewerVisible;
            }
            set
            {
                _isClmContentViewerVisible = value;
                OnPropertyChanged("IsClmContentViewerVisible");
            }
        }

        /// <summary>
        /// Both this setter and CLMContent call InitZoomAndPan, so the control reaches the shown
        /// item whichever of the two is set last.
        /// </summary>
        public IZoomAndPan ZoomAndPanCtrl
        {
            get { return _zoomAndPanCtrl; }
            set
            {
                SetProperty(ref _zoomAndPanCtrl, value);
                InitZoomAndPan();
            }
        }

        public IZoom ZoomUtils
        {
            get { return _zoomUtils; }
            set
            {
                SetProperty(ref _zoomUtils, value);
            }
        }

        public LogicalPresentation ParentPres
        {
            get
            {
                return _parentPres;
            }
        }

        public string SwipeSensitivity { get; private set; }
        #endregion

        public delegate void PresentationChangedDelegate(LogicalPresentation pres, bool isSubPres);
        #region Methods
        /// <summary>
        /// Invoked from navigateToIndex with presentation id, mobile id, key message id, media type
        /// text, present mode, and whether this is the first slide this viewer has shown from that
        /// presentation.
        /// </summary>
        public NewSlideDelegate NewSlide;
        /// <summary>
        /// Index of the parent slide that opened the current sub-presentation; used to return there
        /// and by the presenter-view lookups.
        /// </summary>
        private int _subPresParentSlideIndex;
        private Popup _warningPopup;

        private ClmPresentState _presentMode;
        /// <summary>
        /// History entry: a presentation id and a slide index in that presentation.
        /// </summary>
        private struct LastSlide
        {
            public string _presId;
            public int _slideIdx;
        }

        private LimitedCapacityStack<LastSlide> _stackLastSlides;

        LogicalPresentation _pres;
        ILogUtils _logUtils;
        /// <summary>
        /// Set only while a sub-presentation is open and cleared by GoToParentPres.
        /// </summary>
        protected LogicalPresentation _parentPres;
        private IEnumerable<LogicalPresentation> _subPresentations;
        private IEnumerable<LogicalPresentation> _allPresentations;
        private IEnumerable<LogicalKeyMessage> _sharedResourceKeyMsgs;
        protected bool _isSubPres;
        /// <summary>
        /// One item per existing slide of the presentation last built, in the order of
        /// ExistingPresentationSlides; replaced whole on every rebuild.
        /// </summary>
        public List<VmContentItem> ContentItems;
        /// <summary>
        /// Assigned directly by several paths, so it can be out of range until navigateToIndex
        /// checks it with isValidIndex.
        /// </summary>
        public int ContentIndex;
        protected IKeyMessageTracker _keyMessageTracker;
        /// <summary>
        /// Ids of presentations already shown, so the last NewSlide argument is true only for the
        /// first slide shown from each presentation during this viewer's life.
        /// </summary>
        private HashSet<string> _lastOpenedStampedPresentationIds = new HashSet<string>();
        private readonly IFileSystemService _fileSystemService;
        private IMultiProductPresentationsHelper _multiProductPresentationHelper;
        private IPresentModeNavigationControls _presentModeNaviControls;
        private IEventAggregator _eventAggregator;
        private IMinSlideViewingDuration _slideViewingDuration;
        private VmContentItem _cLMContent;
        private IZoomAndPan _zoomAndPanCtrl;
        private IZoom _zoomUtils;
		/// <summary>
		/// Rotation per slide id, kept across rebuilds so a rotated slide keeps its rotation in
		/// Present mode.
		/// </summary>
		private Dictionary<string, RotationState> _contentItemsRotation = new();

        /// <summary>
        /// Loads hidden state into the presentation, saves rotations from the old items, then
        /// replaces ContentItems with fresh items. CLMContent and ContentIndex are left for the
        /// caller to set.
        /// </summary>
        private void buildContentItems(LogicalPresentation pres)
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmHiddenSlideService>().LoadHiddenState(pres);
            CaptureContentItemsProperties();
            this.ContentItems = new List<VmContentItem>();
            foreach (LogicalPresentationSlide slide in pres.ExistingPresentationSlides)
            {
                AddSlide(slide);
            }
        }

        private void CaptureContentItemsProperties()
        {
            // Rotations are saved only when every old item was built in Present mode; otherwise
            // the map is left as it is.
            if (this.ContentItems == null || this.ContentItems.Any(x => x.PresentMode != ClmPresentState.Present))
                return;

            foreach (var item in this.ContentItems)
            {
                _contentItemsRotation[item.SlideId] = item.Rotation;
            }
        }

        /// <summary>
        /// Builds the item for one slide, wires it to the shared browser, seeds IsViewed from the
        /// tracker, and restores a saved rotation only into Present-mode items.
        /// </summary>
        private void AddSlide(LogicalPresentationSlide slide)
        {
            VmContentItem newVmItem = VmContentItemFactory.GetVmContentItem(slide, _sharedResourceKeyMsgs, _fileSystemService, this.Logger, this.PresentMode, this._pres.IsFixedSize);
            newVmItem.Init(this.WebBrowser);
            newVmItem.IsViewed = IsKeyMsgViewed(newVmItem.KeyMessage.KeyMessageId);
            if (newVmItem.PresentMode == ClmPresentState.Present && _contentItemsRotation.TryGetValue(newVmItem.SlideId, out RotationState rotationValue))
            {
                newVmItem.InitRotation(rotationValue);
            }
            ContentItems.Add(newVmItem);
        }

        /// <summary>
        /// During a call in Present mode the call-level tracker decides; otherwise the viewer's own
        /// key-message tracker does.
        /// </summary>
        public bool IsKeyMsgViewed(string id)
        {
            var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
            if (callReportService.IsCallModeEnabled && PresentMode == ClmPresentState.Present)
            {
                var callKeyMessageTracker = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallKeyMessageTracker>();
                return callKeyMessageTracker.IsKeyMsgViewed(id);
            }

            return _keyMessageTracker.IsKeyMsgViewed(id);
        }

        /// <summary>
        /// Index of the first unviewed item, or -1 when every item is viewed; for example viewed
        /// flags true, false, false give 1.
        /// </summary>
        protected int getSubPresStartingIndex()
        {
            const int NONE = -1;
            var nextItemToBeViewed = ContentItems.FirstOrDefault(x => !x.IsViewed);

            if (nextItemToBeViewed == null)
                return NONE;

            return ContentItems.IndexOf(nextItemToBeViewed);
        }

        /// <summary>
        /// Records the current position, builds the sub-presentation's items and shows its first
        /// required slide unless initialSlideIndex is given. The parent is remembered only when the
        /// current presentation is not itself in the sub-presentation list, so moving from one
        /// sub-presentation to another keeps the original parent.
        /// </summary>
        public void GoToSubPres(LogicalPresentation subPres, int subPresParentSlideIndex, bool skipSubPresNextRequiredSlideCheck, int initialSlideIndex = -1)
        {
            UpdateLastSlide();
        
            using (var _ = new SkipLastSlideUpdateLock())
            {
                buildContentItems(subPres);
                // The new items replace the old, so ContentIndex is reset to a position that
                // exists in them.
                ContentIndex = 0;
                if (initialSlideIndex < 0)
                {
                    // With no index given, start at the first unviewed slide, or at 0 when all are
                    // viewed; for example viewed flags true, true, false start at 2.
                    initialSlideIndex = getSubPresStartingIndex();
                    initialSlideIndex = initialSlideIndex < 0 ? 0 : initialSlideIndex;
                }

                if (_subPresentations.Contains(_pres) == false)
                {
                    _isSubPres = true;

                    _subPresParentSlideIndex = subPresParentSlideIndex;
                    _parentPres = _pres;
                }


                Pres = subPres;
                // The minimum-time check is skipped here because CurrentSlideStartViewTime still
                // belongs to the parent slide.
                GoToSlide(initialSlideIndex, true, new SubPresentationParams(skipSubPresNextRequiredSlideCheck));
                PresentationChangedDelegate presentationChangedDelegate = PresentationChanged;
                presentationChangedDelegate?.Invoke(subPres, true);
            }
        }

        /// <summary>
        /// Does not switch here: it publishes a GoToSlideEvent with the target id, the slide index
        /// and the current id, and subscribers do the switch.
        /// </summary>
        public void GoToPresentation(LogicalPresentation pres, int initialSlideIndex)
        {
            _eventAggregator.GetEvent<GoToSlideEvent>().Publish(new GoToSlideRequest(pres.Id, initialSlideIndex, _pres.Id, false));
        }

        /// <summary>
        /// goes to parent pres of currently displayed sub pres, also has the option to override the slide index go to on the parent
        /// </summary>
        /// <param name="parentSlideOverride"></param>
        public void GoToParentPres(int parentSlideOverride = -1)
        {
            // History is recorded before the lock opens; the sub-presentation is marked viewed
            // only when every one of its items is viewed.
            UpdateLastSlide();
            if (isAllSubPresSlidesViewed())
                markSubPresAsViewed(_pres.Id);

            using (var _ = new SkipLastSlideUpdateLock())
            {
                _isSubPres = false;
                // Items are built from _parentPres before it is cleared; the target slide defaults
                // to the one that opened the sub-presentation.
                buildContentItems(_parentPres);
                Pres = _parentPres;
                _parentPres = null;
                GoToSlide(parentSlideOverride >= 0 ? parentSlideOverride : _subPresParentSlideIndex);
                PresentationChangedDelegate presentationChangedDelegate = PresentationChanged;
                presentationChangedDelegate?.Invoke(_pres, false);
            }
        }

        /// <summary>
        /// Looks up the item's sub-presentation by id; when none matches, a null id is passed on to
        /// IsSubPresViewed.
        /// </summary>
        protected bool isSubPresViewed(VmContentItem item)
        {
            var subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(item.Sub_Presentation_vod__c));

            return IsSubPresViewed(subPres?.Id);
        }

        /// <summary>
        /// During a call in Present mode, a sub-presentation also counts as viewed once every one
        /// of its slides is viewed in the call tracker, and it is then marked viewed there so the
        /// next check answers directly.
        /// </summary>
        public bool IsSubPresViewed(string subPresId)
        {
            var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
            if (callReportService.IsCallModeEnabled && PresentMode == ClmPresentState.Present)
            {
                var callKeyMessageTracker = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallKeyMessageTracker>();
                bool isViewed = callKeyMessageTracker.IsSubPresViewed(subPresId);

                if (!isViewed)
                {
                    var subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(subPresId));
                    if (subPres != null && subPres.ExistingPresentationSlides.All(x => callKeyMessageTracker.IsKeyMsgViewed(x.KeyMessage.KeyMessageId)))
                    {
                        callKeyMessageTracker.MarkSubPresAsViewed(subPres.Id);
                        isViewed = true;
                    }
                }
                
                return isViewed;
            }

            return _keyMessageTracker.IsSubPresViewed(subPresId);
        }

        /// <summary>
        /// Null or empty ids are ignored, and tracker exceptions are logged rather than thrown.
        /// </summary>
        protected void markSubPresAsViewed(string subPresId)
        {
            try
            {
                if (string.IsNullOrEmpty(subPresId)) { return; }
                _keyMessageTracker.MarkSubPresAsViewed(subPresId);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }
        /// <summary>
        /// A presentation passes only when no slide's key message is reported as not downloaded;
        /// one with no slides passes.
        /// </summary>
        public bool IsPresentationValidToGoTo(LogicalPresentation pres)
        {
            return isPresentationDownloaded(pres);
        }

        private bool isPresentationDownloaded(LogicalPresentation pres)
        {
            return !pres.ExistingPresentationSlides.Any(x => ClmUtils.IsKeyMessageNotDownloaded(x.KeyMessage, _fileSystemService));
        }

        /// <summary>
        /// Outside a sub-presentation, or once all its items are viewed, navigation is free;
        /// otherwise the shown slide must have been on screen for the minimum duration.
        /// </summary>
        private bool isNavigationAllowed()
        {
            if (!_isSubPres || isAllSubPresSlidesViewed())
            {
                return true;
            }

            // The elapsed time is made absolute, and its total whole seconds are passed. For
            // example, 75 seconds elapsed gives 75.
            return _slideViewingDuration.IsMinDuration((int)(DateTime.Now - CurrentSlideStartViewTime).Duration().TotalSeconds);
        }
        
        /// <summary>
        /// Acts only inside a sub-presentation and outside a lock scope; the flag it sets is what
        /// isAllSubPresSlidesViewed and GetIndexOfNextRequiredSlide read.
        /// </summary>
        private void markSlideAsViewed()
        {
            if (_isSubPres && !SkipLastSlideUpdateLock.isSet())
                this.ContentItems[this.ContentIndex].IsViewed = true;
        }

        /// <summary>
        /// Pushes the current presentation and index only in Present mode, outside a lock scope,
        /// with a non-negative index, and not inside an unviewed sub-presentation.
        /// </summary>
        private void UpdateLastSlide()
        {
            if (SkipLastSlideUpdateLock.isSet() || PresentMode != ClmPresentState.Present || IsLastSlideDisabledForSubPres || _stackLastSlides == null)
            {
                return;
            }

            if (ContentIndex >= 0)
            {
                _stackLastSlides.Push(new LastSlide { _presId = _pres.Id, _slideIdx = ContentIndex });
            }
        }

        /// <summary>
        /// Also true for an empty list, since All holds when there are no items.
        /// </summary>
        private bool isAllSubPresSlidesViewed()
        {
            return this.ContentItems.All(x => x.IsViewed);
        }
        /// <summary>
        /// Searches forward from currentIndex for an unviewed item, then again from 0; an
        /// out-of-range start is returned unchanged and -1 means every item is viewed. For example
        /// flags viewed, unviewed, viewed, viewed with start 2 give 1 on the second pass.
        /// </summary>
        public int GetIndexOfNextRequiredSlide(int currentIndex)
        {
            if (!isValidIndex(currentIndex))
            {
                return currentIndex;                
            }

            for (int i = currentIndex; i < ContentItems.Count; i++)
            {
                if (!ContentItems[i].IsViewed)
                    return i;
            }

            for (int i = 0; i < ContentItems.Count; i++)
            {
                if (!ContentItems[i].IsViewed)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Pops one history entry and returns to it: within the current presentation directly,
        /// otherwise to the parent, a sub-presentation, or another presentation through the
        /// GoToSlideEvent. The pop and jump happen inside the lock, so the jump adds no new entry.
        /// </summary>
        public void GoToLastSlide()
        {
            markSlideAsViewed();

            if (IsLastEnabled)
            {
                using (var _ = new SkipLastSlideUpdateLock())
                {
                    // An entry whose presentation is neither current, parent, sub-presentation nor
                    // in the full list is dropped without navigating.
                    var lastSlide = _stackLastSlides.Pop();
                    if (lastSlide._presId != this._pres.Id)
                    {
                        if (_parentPres != null && _parentPres.Id == lastSlide._presId)
                        {
                            GoToParentPres(lastSlide._slideIdx);
                            return;
                        }

                        LogicalPresentation subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(lastSlide._presId));
                        if (subPres != null)
                        {
                            // The entry's slide index is used as stored, without the redirect to
                            // the next required slide.
                            GoToSubPres(subPres, ContentIndex, true, lastSlide._slideIdx);
                            return;
                        }


                        LogicalPresentation presToGoTo = _allPresentations.FirstOrDefault(x => x.Id.Equals(lastSlide._presId));
                        if (presToGoTo != null)
                        {
                            if (presToGoTo != null && PrepPresFunction != null)
                            {
                                presToGoTo = PrepPresFunction(presToGoTo);
                            }
                            GoToPresentation(presToGoTo, lastSlide._slideIdx);
                            return;
                        }
                    }
                    else
                    {
                        GoToSlide(lastSlide._slideIdx, new SubPresentationParams(true));
                    }
                }
            }
        }
        /// <summary>
        /// Inside a sub-presentation, next means the next required slide, or the parent once all
        /// items are viewed; at the parent level it moves to the next visible item, so from index 1
        /// with item 2 hidden and item 3 visible it goes to 3.
        /// </summary>
        public void GoToNextSlide()
        {
            // The current slide is marked first so the all-viewed check below counts it.
            markSlideAsViewed();
            if (this._isSubPres)
            {
                if (isAllSubPresSlidesViewed())
                    GoToParentPres();
                else
                    GoToSlide(GetIndexOfNextRequiredSlide(ContentIndex));

                return;
            }

            if (IsNextEnabled)
            {
                var newIndex = this.ContentIndex + 1;
                while (newIndex < ContentItems.Count && ContentItems[newIndex].IsHidden) { ++newIndex; }
                if (newIndex < ContentItems.Count)
                {
                    GoToSlide(newIndex);
                }
            }
        }
        /// <summary>
        /// Moves to the nearest earlier visible item; inside a sub-presentation IsPrevEnabled is
        /// false, so only the current slide gets marked viewed.
        /// </summary>
        public void GoToPrevSlide()
        {
            markSlideAsViewed();
            if (IsPrevEnabled)
            {
                var newIndex = this.ContentIndex - 1;
                while (newIndex >= 0 && ContentItems[newIndex].IsHidden) { --newIndex; }
                if (newIndex >= 0)
                {
                    GoToSlide(newIndex);
                }
            }
        }
        public void GoToSlide(int index)
        {
            GoToSlide(index, new SubPresentationParams());
        }

        /// <summary>
        /// When the params ask for it, an open sub-presentation is left first, so index then refers
        /// to the parent's items.
        /// </summary>
        public void GoToSlide(int index, SubPresentationParams subPresentationParams)
        {            
            if (this._isSubPres && subPresentationParams.GoToParentPresBeforeNavigate)
            {
                markSlideAsViewed();
                GoToParentPres();
            }
            
            GoToSlide(index, false, subPresentationParams);
        }

        /// <summary>
        /// Main path for showing an index: it enforces the minimum viewing time unless told to
        /// skip, opens a linked sub-presentation from a parent slide when needed, and otherwise
        /// hands the switch to navigateToIndex on the UI thread. Invalid indexes are ignored and
        /// exceptions are logged.
        /// </summary>
        public void GoToSlide(int index, bool skipMinTimeCheck, SubPresentationParams subPresentationParams)
        {
            try
            {
                if (!skipMinTimeCheck && !isNavigationAllowed())
                {
                    return;
                }

                markSlideAsViewed();

                if (isValidIndex(index))
                {
                    var item = ContentItems[index];

                    // A sub-presentation opens only from the parent level, when the item links one
                    // that is not yet viewed or the params turn that viewed check off.
                    if (!_isSubPres && item.HasSubPresentation && (subPresentationParams.SkipIsSubPresentationViewedCheck || !isSubPresViewed(item)))
                    {
                        var subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(item.Sub_Presentation_vod__c));
                        GoToSubPres(subPres, index, subPresentationParams.SkipSubPresNextRequiredSlideCheck);
                    }
                    else
                    {
                        DispatcherHelper.CheckBeginInvokeOnUi(() => { navigateToIndex(index, subPresentationParams.SkipSubPresNextRequiredSlideCheck); });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Handles a go-to request from the API: a single parameter targets this presentation;
        /// otherwise the request is tried against this presentation, then its sub-presentations by
        /// id or vault external id, then all presentations. A slide that matches nothing is
        /// ignored.
        /// </summary>
        public void GoToSlide(VMTortenexApi.GotoSlideParams param)
        {
            if (param == null || !param.IsValidParams)
                return;

            if (param.IsSingleParam)
            {
                int slideIndex = getGotoSlideIndex(param, ContentItems.Select(x => x.KeyMessage).ToList());
                if (slideIndex >= 0)
                {
                    GoToSlide(slideIndex);
                }
                return;
            }

            if (isPresentationSameGoto(_pres, param))
            {
                GoToSlide(getGotoSlideIndex(param, ContentItems.Select(x => x.KeyMessage).ToList()));
                return;
            }

            LogicalPresentation subPres = null;
            if (!string.IsNullOrEmpty(param.PresentationId))
            {
                subPres = _subPresentations.Where(x => string.Compare(param.PresentationId, x.PresentationId ?? string.Empty, true) == 0).FirstOrDefault();
            }
            else if (!string.IsNullOrEmpty(param.PresentationVaultExternalId))
            {
                subPres = _subPresentations.Where(x => string.Compare(param.PresentationVaultExternalId, x.VaultExternalId ?? string.Empty, true) == 0).FirstOrDefault();
            }

            if (subPres != null)
            {
                int subPresSlideIndex = getGotoSlideIndex(param, subPres.ExistingPresentationSlides.Select(x => x.KeyMessage).ToList());
                if (subPresSlideIndex >= 0)
                {
                    // The parent slide is the first item linking this sub-presentation, which
                    // gives index -1 when none links it.
                    var parentSlide = ContentItems.Where(x => !string.IsNullOrEmpty(x.Sub_Presentation_vod__c) && x.Sub_Presentation_vod__c.Equals(subPres.Id)).FirstOrDefault();
                    GoToSubPres(subPres, ContentItems.IndexOf(parentSlide), true, subPresSlideIndex);
                }
                return;
            }

            LogicalPresentation presentationToGoTo = getPresentationToGoTo(param, true);
            if (isValidPres(presentationToGoTo))
            {
                int presSlideIndex = getGotoSlideIndex(param, presentationToGoTo.ExistingPresentationSlides.Select(x => x.KeyMessage).ToList());
                if (presSlideIndex >= 0)
                {
                    // When the target is the parent of the open sub-presentation and that one is
                    // fully viewed, it is marked viewed and the sub-presentation state is dropped
                    // before the event is published.
                    if (isPresentationToGoToParentPres(presentationToGoTo))
                    {
                        markSlideAsViewed();
                        if (isAllSubPresSlidesViewed())
                        {
                            markSubPresAsViewed(_pres.Id);
                            _isSubPres = false;
                            _parentPres = null;
                        }
                    }
                    GoToPresentation(presentationToGoTo, presSlideIndex);
                }
            }
        }

        /// <summary>
        /// Does the actual switch: redirects to the next required slide inside a sub-presentation
        /// unless told not to, records history when the index changes, shows the item, restarts
        /// view timing and raises NewSlide and SlideChanged. Returns false and changes nothing when
        /// the final index is invalid.
        /// </summary>
        private bool navigateToIndex(int index, bool skipSubPresNextRequiredSlideCheck)
        {
            if (_isSubPres && !skipSubPresNextRequiredSlideCheck)
            {
                // With viewed flags true, true, false and index 0, the slide shown is 2.
                index = GetIndexOfNextRequiredSlide(index);
            }

            if (!isValidIndex(index))
                return false;
          
            // update last viewed only if starting point is different
            if (index != ContentIndex)
            {
                UpdateLastSlide();
            }
            
            ContentIndex = index;
            CLMContent = ContentItems[ContentIndex];

            // Not awaited; it clears AlreadySwiped about a second later.
            slideChangedUpdate();

            // This assignment drives OnCurrentSlideStart through the subscription made in the
            // constructor.
            CurrentSlideStartViewTime = DateTime.Now;

            _keyMessageTracker.StartViewingNewSlide(CLMContent.KeyMessage, _pres);
            NewSlide?.Invoke(_pres?.Id, _pres?.MobileId, CLMContent.KeyMessage.KeyMessageId, CLMContent.GetMediaTypeSting(), PresentMode, !_lastOpenedStampedPresentationIds.Contains(_pres?.Id));
            // Added only after NewSlide, so its first-time flag is true on the first call for each
            // presentation.
            _lastOpenedStampedPresentationIds.Add(_pres?.Id);
            SlideChanged?.Invoke(null, null);
            return true;
        }

        public void RefreshCurrentSlide()
        {
            CLMContent?.Refresh();
        }

        /// <summary>
        /// Valid means a non-null presentation with at least one existing slide.
        /// </summary>
        protected bool isValidPres(LogicalPresentation pres)
        {
            bool isValid = false;

            if (pres != null && pres.ExistingPresentationSlides != null)
            {
                if (pres.ExistingPresentationSlides.Count > 0)
                    isValid = true;
            }

            return isValid;

        }

        /// <summary>
        /// For the two go-to types it compares PresentationId or VaultExternalId with exact string
        /// equality; any other type counts as the same presentation. Returns false when no
        /// presentations are loaded.
        /// </summary>
        protected bool isPresentationSameGoto(LogicalPresentation pres, VMTortenexApi.GotoSlideParams param)
        {
            if (param == null || _allPresentations == null || _allPresentations.Count() == 0 || pres == null)
                return false;

            bool isPresSame = false;

            switch (param.Type)
            {
                case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlide:
                    isPresSame = (pres.PresentationId == param.PresentationId);
                    break;
                case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlideV2:
                    isPresSame = (pres.VaultExternalId == param.PresentationVaultExternalId);
                    break;
                default:
                    isPresSame = true;
                    break;
            }

            return isPresSame;
        }

        /// <summary>
        /// Matches all presentations by id ignoring case, then either lets the multi-product helper
        /// pick among the matches, given the current key message and the player's XamlRoot, or
        /// takes the first match. The result goes through PrepPresFunction when it is set.
        /// </summary>
        protected LogicalPresentation getPresentationToGoTo(VMTortenexApi.GotoSlideParams param, bool useMultiProductMatching)
        {
            if (param == null || _allPresentations == null || _allPresentations.Count() == 0)
                return null;

            LogicalPresentation presentationToShow = null;   
            switch (param.Type)
            {
                case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlide:
                    if (!string.IsNullOrEmpty(param.PresentationId))
                    {
                        var match = from allPres in _allPresentations
                                    where string.Compare(param.PresentationId, allPres.PresentationId ?? string.Empty, true) == 0
                                    select allPres;
                        
                        if (useMultiProductMatching)
                        {
                            presentationToShow = _multiProductPresentationHelper.SelectOne(this.CurrentKeyMessage, match, _clmPlayer?.ClmPlayerPage?.XamlRoot, true);
                        }
                        else
                        {
                            presentationToShow = match.FirstOrDefault();
                        }
                    }
                    break;
                case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlideV2:
                    if (!string.IsNullOrEmpty(param.PresentationVaultExternalId))
                    {
                        var matched = from allPres in _allPresentations
                                    where string.Compare(param.PresentationVaultExternalId, allPres.VaultExternalId ?? string.Empty, true) == 0
                                      select allPres;

                        if (useMultiProductMatching)
                        {
                            presentationToShow = _multiProductPresentationHelper.SelectOne(this.CurrentKeyMessage, matched, _clmPlayer?.ClmPlayerPage?.XamlRoot, false);
                        }
                        else
                        {
                            presentationToShow = matched.FirstOrDefault();
                        }
                    }
                    break;
            }

            if (presentationToShow != null && PrepPresFunction != null)
            {
                presentationToShow = PrepPresFunction(presentationToShow);
            }

            return presentationToShow;
        }

        /// <summary>
        /// Returns the index of the first key message matching the request, ignoring case: by media
        /// file name or key message id for gotoSlide, by vault external id for gotoSlideV2. Returns
        /// -1 for no match or invalid params; for example KeyMessage "intro.zip" matches an item
        /// whose MediaFileName is "INTRO.zip".
        /// </summary>
        public int getGotoSlideIndex(VMTortenexApi.GotoSlideParams param, List<LogicalKeyMessage> items)
        {
            if (param == null || items == null || !param.IsValidParams)
            {
                return -1;
            }

            for (int i = 0; i < items.Count; i++)
            {
                switch (param.Type)
                {
                    case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlide:
                        if (string.Compare(param.KeyMessage, items[i]?.MediaFileName ?? string.Empty, true) == 0
                            || string.Compare(param.KeyMessage, items[i]?.KeyMessageId ?? string.Empty, true) == 0)
                        {
                            return i;
                        }
                        break;
                    case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlideV2:
                        if (string.Compare(param.Slide, items[i]?.VaultExternalId ?? string.Empty, true) == 0)
                        {
                            return i;
                        }
                        break;
                }
            }

            return -1;
        }

        /// <summary>
        /// Deactivates the shown item through the CLMContent setter, so Content falls back to the
        /// no-slides placeholder.
        /// </summary>
        internal void ResetContent()
        {
            this.CLMContent = null;
        }

        /// <summary>
        /// True only when a parent is remembered and its id equals the target's id.
        /// </summary>
        protected bool isPresentationToGoToParentPres(LogicalPresentation presentationToGoTo)
        {

            if (string.IsNullOrEmpty(presentationToGoTo?.Id)) { return false; }

            if (_parentPres != null)
            {
                return _parentPres?.Id?.Equals(presentationToGoTo.Id) == true;
            }

            return false;
        }

        /// <summary>
        /// After a one-second delay AlreadySwiped is reset, so a swipe flag set right after a slide
        /// change lasts for about that second.
        /// </summary>
        private async void slideChangedUpdate()
        {
            await Task.Delay(1000);
            AlreadySwiped = false;
        }

        /// <summary>
        /// Also false while ContentItems is null.
        /// </summary>
        protected bool isValidIndex(int index)
        {
            return index >= 0 && ContentItems != null && index < ContentItems.Count;
        }

        /// <summary>
        /// Pausing and resuming use CLMContent, the shown item, rather than the item at
        /// ContentIndex.
        /// </summary>
        public void PauseViewingSlide()
        {
            if (CLMContent != null)
            {
                _keyMessageTracker.PauseViewingSlide(CLMContent.KeyMessage, _pres);
            }
        }

        public async Task ResumeViewingSlide()
        {
            if (CLMContent != null)
            {
                await _keyMessageTracker.ResumeViewingSlide(CLMContent.KeyMessage, _pres);
            }
        }

        public void DisableContent()
        {
            CLMContent?.DisableContent();
        }

        /// <summary>
        /// Zoom and rotate are ignored while the slide tray is open; zoom also receives the
        /// player's presenter view.
        /// </summary>
        internal void SlideZoomIn(ZoomAction zoomAction)
        {
            if (this.ClmPlayer != null && this.ClmPlayer.IsSlideTrayOpen)
            {
                return;
            }

            CLMContent?.ApplyZoomAction(zoomAction, ClmPlayer?.PresenterView);
        }

        internal void SlideRotate(RotateAction rotateAction)
        {
            if (this.ClmPlayer != null && this.ClmPlayer.IsSlideTrayOpen)
            {
                return;
            }

            CLMContent?.Rotate(rotateAction);
        }
        #endregion
        /// <summary>
        /// Keeps navigation disabled during the minimum viewing time; StopCurrentSlideDurationTimer
        /// keeps at most one alive.
        /// </summary>
        private DispatcherTimer _currentSlideDurationTimer;

        /// <summary>
        /// Private, but changed through SetProperty, which the WhenAnyValue subscription in the
        /// constructor observes.
        /// </summary>
        private DateTime CurrentSlideStartViewTime
        {
            get => _currentSlideStartViewTime;
            set => this.SetProperty(ref _currentSlideStartViewTime, value);
        }

        public bool IsNavigationDisabled
        {
            get => _isNavigationDisabled;
            set => this.SetProperty(ref _isNavigationDisabled, value);
        }

        /// <summary>
        /// Works out, without navigating, where next would lead for the presenter view: the
        /// presentation, the slide index in it, and whether that slide is required. Returns false
        /// when there is nowhere to go.
        /// </summary>
        public bool GetPresenterViewNextSlideInfo(out LogicalPresentation nextPres, out int nextSlideIdx, out bool isRequired)
        {
            nextPres = null;
            nextSlideIdx = -1;
            isRequired = false;

            if (this._isSubPres)
            {
                // When the shown slide is the only unviewed one, finishing it completes the
                // sub-presentation, so that case already counts as viewed.
                var isCurrentSubPresViewed = IsSubPresViewed(this._pres.Id);
                if (!isCurrentSubPresViewed)
                {
                    var currentSlide = this.ContentItems[this.ContentIndex];
                    var notViewedContentItems = ContentItems.Where(x => !x.IsViewed).ToList();
                    if (notViewedContentItems.Count() == 1 && notViewedContentItems.First().KeyMessage.KeyMessageId == currentSlide.KeyMessage.KeyMessageId)
                    {
                        isCurrentSubPresViewed = true;
                    }
                }

                if (isCurrentSubPresViewed)
                {
                    // From the last item, next leads to the parent slide that links this
                    // sub-presentation, found by DisplayOrder; for example parent slides ordered
                    // A, B, C with B linking here give index 1.
                    if (this.ContentIndex == ContentItems.Count() - 1)
                    {
                        nextPres = _parentPres;
                        var orderedSlides = (from x in _parentPres.ExistingPresentationSlides orderby x.DisplayOrder select x).ToList();
                        var curSlide = orderedSlides.FirstOrDefault(x => x.SubPresentationId == _pres.Id);
                        if (curSlide != null)
                        {
                            nextSlideIdx = orderedSlides.IndexOf(curSlide);
                        }
                        else
                        {
                            nextSlideIdx = _subPresParentSlideIndex;
                        }
                    }
                    else
                    {
                        nextPres = _pres;
                        nextSlideIdx = this.ContentIndex + 1;
                    }
                    return true;
                }
                else
                {
                    nextPres = _pres;
                    // From the last index the start is out of range and returned unchanged, so the
                    // search below is repeated from 0.
                    nextSlideIdx = GetIndexOfNextRequiredSlide(this.ContentIndex + 1);
                    if (nextSlideIdx < 0 || nextSlideIdx >= ContentItems.Count())
                    {
                        nextSlideIdx = GetIndexOfNextRequiredSlide(0);
                        if (nextSlideIdx < 0 || nextSlideIdx >= ContentItems.Count())
                        {
                            nextSlideIdx = ContentIndex;
                            // No unviewed item remains, so the index stays on the current slide
                            // and the result is false.
                            return false;
                        }
                    }
                    isRequired = true;
                    return true;
                }
            }
            else
            {
                // At the parent level, hidden items are skipped; when the next item opens an
                // unviewed sub-presentation, the result points at that sub-presentation's first
                // unviewed slide by DisplayOrder.
                if (IsNextEnabled)
                {
                    nextPres = _pres;
                    nextSlideIdx = this.ContentIndex + 1;
                    while (nextSlideIdx < ContentItems.Count && ContentItems[nextSlideIdx].IsHidden)
                    {
                        nextSlideIdx++;
                    }
                    if (nextSlideIdx >= ContentItems.Count)
                    {
                        return false;
                    }
                    var nextSlide = ContentItems[nextSlideIdx];
                    if (nextSlide.HasSubPresentation && !isSubPresViewed(nextSlide))
                    {
                        var nextSubPres = _subPresentations.FirstOrDefault(x => x.Id == nextSlide.Sub_Presentation_vod__c);
                        if (nextSubPres != null)
                        {
                            var orderedSlides = (from x in nextSubPres.ExistingPresentationSlides orderby x.DisplayOrder select x).ToList();
                            var reqSlide = orderedSlides.FirstOrDefault(x => !IsKeyMsgViewed(x.KeyMessage.KeyMessageId));
                            if (reqSlide != null)
                            {
                                nextPres = nextSubPres;
                                nextSlideIdx = orderedSlides.IndexOf(reqSlide);
                                isRequired = true;
                            }
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of the next lookup for going back. In a viewed sub-presentation, index 0 leads to
        /// the parent slide before the linking one; an unviewed sub-presentation has no previous.
        /// At the parent level the nearest earlier visible item is used, redirected into an
        /// unviewed sub-presentation when that item links one.
        /// </summary>
        public bool GetPresenterViewPrevSlideInfo(out LogicalPresentation prevPres, out int prevSlideIdx)
        {
            if (this._isSubPres)
            {
                if (IsSubPresViewed(this._pres.Id))
                {
                    if (this.ContentIndex == 0)
                    {
                        prevPres = _parentPres;
                        var orderedSlides = (from x in _parentPres.ExistingPresentationSlides orderby x.DisplayOrder select x).ToList();
                        var curSlide = orderedSlides.FirstOrDefault(x => x.SubPresentationId == _pres.Id);
                        if (curSlide != null)
                        {
                            // For example parent slides A, B, C with C linking here give index 1,
                            // slide B; with A linking here the result is -1 and the method returns
                            // false.
                            prevSlideIdx = orderedSlides.IndexOf(curSlide) - 1;
                        }
                        else
                        {
                            prevSlideIdx = _subPresParentSlideIndex - 1;
                        }
                        if (prevSlideIdx >= 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        prevPres = _pres;
                        prevSlideIdx = this.ContentIndex - 1;
                        return true;
                    }
                }
            }
            else if (IsPrevEnabled)
            {
                prevPres = _pres;
                prevSlideIdx = this.ContentIndex - 1;
                while (prevSlideIdx >= 0 && ContentItems[prevSlideIdx].IsHidden)
                {
                    prevSlideIdx--;
                }
                if (prevSlideIdx < 0)
                {
                    prevPres = null;
                    prevSlideIdx = -1;
                    return false;
                }
                var prevSlide = ContentItems[prevSlideIdx];
                if (prevSlide.HasSubPresentation && !isSubPresViewed(prevSlide))
                {
                    var prevSubPres = _subPresentations.FirstOrDefault(x => x.Id == prevSlide.Sub_Presentation_vod__c);
                    if (prevSubPres != null)
                    {
                        var orderedSlides = (from x in prevSubPres.ExistingPresentationSlides orderby x.DisplayOrder select x).ToList();
                        var reqSlide = orderedSlides.FirstOrDefault(x => !IsKeyMsgViewed(x.KeyMessage.KeyMessageId));
                        if (reqSlide != null)
                        {
                            prevPres = prevSubPres;
                            prevSlideIdx = orderedSlides.IndexOf(reqSlide);
                        }
                    }
                }
                return true;
            }

            prevPres = null;
            prevSlideIdx = -1;
            return false;
        }

        /// <summary>
        /// Jumps to a target picked in the presenter view, doing nothing when it is already shown.
        /// A sub-presentation opens at 0 when viewed, otherwise at its first required slide,
        /// whatever slideIdx says; a presentation that is neither current, parent nor
        /// sub-presentation is ignored.
        /// </summary>
        public void GotoPresenterViewSlide(string presId, int slideIdx)
        {
            if (this.Pres != null && this.Pres.Id == presId && this.ContentIndex == slideIdx)
            {
                return;
            }

            markSlideAsViewed();
            if (presId != this._pres.Id)
            {
                if (_parentPres != null && _parentPres.Id == presId)
                {
                    GoToParentPres(slideIdx);
                    return;
                }

                LogicalPresentation subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(presId));
                if (subPres != null)
                {
                    int initialSlideIdx = IsSubPresViewed(subPres.Id) ? 0 : -1;
                    GoToSubPres(subPres, ContentIndex, true, initialSlideIdx);                    
                    return;
                }
            }
            else
            {
                GoToSlide(slideIdx, new SubPresentationParams(true));
            }
        }

        public override bool Equals(object obj)
        {
            return false;
        }

        /// <summary>
        /// Disposes the browser, cleans and drops every item and the placeholder, and clears
        /// callbacks and references. It expects ContentItems to be built, and afterwards
        /// ContentItems is null.
        /// </summary>
        internal void CleanUp()
        {
            try
            {
                WebBrowser?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }

            foreach (var item in ContentItems)
            {
                item.CleanUp();
            }
            ContentItems.Clear();
            ContentItems = null;

            NoSlidesContent?.CleanUp();
            NoSlidesContent = null;
            
            NewSlide = null;
            _clmPlayer = null;
            _cLMContent = null;
            PresentationChanged = null;
            PrepPresFunction = null;
            PrepSubPresFunction = null;

            _presentModeNaviControls = null;
        }

        /// <summary>
        /// Replaces the presentation and rebuilds its items without showing a slide or changing
        /// ContentIndex.
        /// </summary>
        public void UpdatePresentation(LogicalPresentation pres)
        {
            this.Pres = pres;
            buildContentItems(this.Pres);
        }

        /// <summary>
        /// The shown presentation, which is the sub-presentation while one is open.
        /// </summary>
        LogicalPresentation IViewedSubpresentations.CurrentPres => Pres;

        private bool _isNavigationDisabled;

        private DateTime _currentSlideStartViewTime;
    }
}
