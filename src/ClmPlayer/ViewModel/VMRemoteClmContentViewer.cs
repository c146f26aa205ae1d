/*
 * Drives a slide presentation shown through a remote presenter web page. It keeps the slide items
 * of the current presentation, the current index and a bounded history of visited slides, and
 * routes navigation requests from buttons, page messages and the remote session through the
 * GoToSlide overloads. A top-level slide that carries a sub-presentation diverts into it: the item
 * list is swapped, the parent and entry slide are recorded, and each slide must stay on screen for
 * a minimum time until every slide of it is viewed. Init builds the items, selects the first slide
 * and then takes the session from the player. InitRemoteClmPage then waits for the browser, sends
 * the presentation and loads the presenter URL, and it dereferences WebBrowser, so InitBrowser
 * must have run first. CleanUp releases the session reference, the browser and the items.
 */
using Tortenex.CrmDesktop.Common.Builders;
using Tortenex.CrmDesktop.Common.Components.Razor;
using Tortenex.CrmDesktop.Common.Constants;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Utilities.Logging;
using ClmPlayer.Browser;
using ClmPlayer.Controllers;
using ClmPlayer.Controllers.Execution;
using ClmPlayer.Dto;
using ClmPlayer.Factory;
using ClmPlayer.Properties;
using ClmPlayer.UICommand;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using MelneDor.Common;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Models.ResourceManagement;
using MelneDor.Common.Applications.Services;
using ValroNor;
using Windows.Foundation;

namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// Exposes Pres as the interface's CurrentPres. Navigation state is kept in instance fields
    /// that the navigation methods read and change, mostly from UI-thread callbacks.
    /// </summary>
    public class VMRemoteClmContentViewer : VMBase, IViewedSubpresentations
    {
        /// <summary>
        /// Raised with null sender and null args at the end of every successful navigateToIndex.
        /// </summary>
        public RoutedEventHandler SlideChanged;
        /// <summary>
        /// Invoked with the sub-presentation and true on entering one, and with the parent and
        /// false after returning to the parent.
        /// </summary>
        public PresentationChangedDelegate PresentationChanged;

        /// <summary>
        /// slideChangedUpdate sets this back to false one second after each slide change; this
        /// class never sets it to true.
        /// </summary>
        public bool AlreadySwiped = false;
        private LogicalPresentation _pres;

        /// <summary>
        /// History entry that pairs a presentation id with a slide index, so GoToLastSlide can
        /// return to a slide in another presentation.
        /// </summary>
        struct LastSlide
        {
            public string _presId;
            public int _slideIdx;
        }
        private ILogUtils _logUtils = null;
        /// <summary>
        /// Non-null only while inside a sub-presentation. GoToSubPres sets it, and GoToParentPres
        /// or a GoToSlide(params) jump back to the parent clears it. Init derives _isSubPres from
        /// it.
        /// </summary>
        protected LogicalPresentation _parentPres = null;
        /// <summary>
        /// Sub-presentations matched by Id against an item's Sub_Presentation_vod__c. The
        /// constructor and the update methods replace null with an empty list, so the
        /// FirstOrDefault lookups never run on null.
        /// </summary>
        private IEnumerable<LogicalPresentation> _subPresentations = null;
        private IEnumerable<LogicalPresentation> _allPresentations = null;
        private IEnumerable<LogicalKeyMessage> _sharedResourceKeyMsgs = null;
        protected bool _isSubPres;

        /// <summary>
        /// One item per ExistingPresentationSlides entry of the current presentation. It is rebuilt
        /// on every switch between parent and sub-presentation, and ContentIndex indexes into it.
        /// </summary>
        public List<VmRemoteClmContentItem> ContentItems;
        /// <summary>
        /// Starts as the constructor's startingIndex; Init raises a negative value to 0.
        /// </summary>
        public int ContentIndex;
        protected IKeyMessageTracker _keyMessageTracker;
        private readonly IFileSystemService _fileSystemService;
        private IMultiProductPresentationsHelper _multiProductPresentationHelper;
        private IPresentModeNavigationControls _presentModeNaviControls;
        private IMinSlideViewingDuration _slideViewingDuration;
        private IMessageService _messageService;
        private VmRemoteClmContentItem _cLMContent;
        private Popup _warningPopup;
        public Func<LogicalPresentation, IEnumerable<LogicalPresentation>> PrepSubPresFunction { get; set; }
        public FrameworkElement ContentViewerPresenter { get; set; }
        public RemoteClmWebBrowser WebBrowser { get; private set; }

        public VMRemoteClmPlayer ClmPlayer => _clmPlayer;
        private IEventAggregator _eventAggregator = null;

        public IRemoteClmSession RemoteClmSession => _remoteClmSession;

        public delegate void PresentationChangedDelegate(LogicalPresentation pres, bool isSubPres);
        /// <summary>
        /// Called once per navigated slide with the presentation id, mobile id, key message id,
        /// media type string and a first-open flag.
        /// </summary>
        public RemoteClmPlayerController.NewSlideDelegate NewSlide;
        /// <summary>
        /// Applied to a presentation chosen by GoToLastSlide or getPresentationToGoTo before it is
        /// navigated to.
        /// </summary>
        public Func<LogicalPresentation, LogicalPresentation> PrepPresFunction { get; set; }

        private VMRemoteClmPlayer _clmPlayer;
        /// <summary>
        /// Setting deactivates the old item, passing it the new one, then activates the new item.
        /// It raises change notices for both CLMContent and Content, then tells the remote
        /// presenter the current ContentIndex. navigateToIndex sets ContentIndex before this
        /// property, so the index sent is the new one.
        /// </summary>
        public VmRemoteClmContentItem CLMContent {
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
                // The task is discarded, so the setter returns without waiting for the remote
                // presenter.
                _ = UpdateRemoteClmSlideSelection();
            }
        }

        public VmRemoteClmContentItem Content {
            get
            {
                return _cLMContent;
            }
        }

        /// <summary>
        /// True when the history holds at least one entry and back navigation is not blocked by an
        /// unfinished sub-presentation.
        /// </summary>
        public bool IsLastEnabled {
            get
            {
                return _stackLastSlides != null && _stackLastSlides.Count > 0 && !IsLastSlideDisabledForSubPres;
            }
        }

        /// <summary>
        /// Inside a sub-presentation not yet recorded as viewed, back navigation is blocked and
        /// UpdateLastSlide pushes nothing.
        /// </summary>
        public bool IsLastSlideDisabledForSubPres
        {
            get {
                return IsSubPres && _pres != null && !IsSubPresViewed(_pres.Id);
            }
        }
        /// <summary>
        /// Enabled while ContentIndex + 1 &lt;= Count - 1. With 5 items, index 3 gives 4 &lt;= 4,
        /// so enabled; index 4 gives 5 &gt; 4, so disabled. A null list gives false.
        /// </summary>
        public bool IsNextEnabled {
            get
            {
                return (ContentItems == null ? false : (ContentItems.Count - 1 < ContentIndex + 1) ? false : true);
            }
        }
        /// <summary>
        /// Always false inside a sub-presentation; otherwise true only when the index is above 0.
        /// </summary>
        public bool IsPrevEnabled {
            get
            {
                return (_isSubPres ? false : ContentItems == null ? false : (ContentIndex > 0) ? true : false);
            }
        }
        public bool IsSubPres { get { return _isSubPres; } }

        public string SessionId { get; set; }
        public string ServerUrl { get; set; }

        /// <summary>
        /// History of slides left behind, created in the constructor with a capacity of 10.
        /// </summary>
        private LimitedCapacityStack<LastSlide> _stackLastSlides;

        /// <summary>
        /// The setter stores the value with a change notice. It then runs
        /// SwitchRemoteClmPresentation on the thread pool and blocks the caller until the switch
        /// finishes. The switch returns false without contacting anything when there is no player
        /// or no open session, as in the constructor, which sets Pres before _clmPlayer.
        /// </summary>
        public LogicalPresentation Pres
        {
            get
            {
                return _pres;
            }
            set
            {
                SetProperty<LogicalPresentation>(ref _pres, value);
                Task.Run(() => SwitchRemoteClmPresentation(value)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Null when ContentIndex is outside the list; ContentItems itself must not be null here.
        /// </summary>
        public LogicalKeyMessage CurrentKeyMessage => ContentItems.ElementAtOrDefault(ContentIndex)?.KeyMessage;

        /// <summary>
        /// Reset on each navigation; OnCurrentSlideStart and isNavigationAllowed measure the
        /// minimum viewing time from it.
        /// </summary>
        private DateTime _currentSlideStartViewTime;
        private bool _isNavigationDisabled;
        private DispatcherTimer _currentSlideDurationTimer;

        private IRemoteClmSession _remoteClmSession;
        /// <summary>
        /// Set once InitRemoteClmPage has passed its checks; this class never resets it, so the
        /// page is set up at most once per instance.
        /// </summary>
        private bool _isRemoteClmPageInitialized;
        private string _remoteClmPresenterUrlPath;

        /// <summary>
        /// Builds the items for _pres and selects the start slide before creating the remote
        /// session. Returns early when _pres is null. Exceptions are logged, not rethrown.
        /// </summary>
        public async Task Init()
        {
            try
            {
                // Inside this using block, UpdateLastSlide and markSlideAsViewed check
                // SkipLastSlideUpdateLock.isSet() and skip their work when it reports set. So the
                // initial navigation neither records history nor marks a slide viewed.
                using (new SkipLastSlideUpdateLock())
                {
                    if (_pres == null)
                    {
                        return;
                    }
                    _keyMessageTracker.PresentMode = ClmPresentState.Present;
                    _stackLastSlides.Clear();
                    if(WebBrowser != null)
                    {
                        WebBrowser.NavigateToUrl(null);
                    }
                    buildContentItems(_pres);
                    _keyMessageTracker.InitViewedSubpresentations(_subPresentations);
                    // Set before GoToSlide so that the navigation below applies the
                    // sub-presentation rules when a parent is recorded.
                    _isSubPres = (_parentPres != null);
                    if (ContentIndex < 0)
                    {
                        ContentIndex = 0;
                    }
                    GoToSlide(ContentIndex);

                    // CreateRemoteClmSession returns at once when a session already exists, so a
                    // repeated Init only rebuilds items and reselects the slide.
                    await CreateRemoteClmSession();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        private bool _isClmContentViewerVisible = true;
        public bool IsClmContentViewerVisible
        {
            get { return _isClmContentViewerVisible; }
            set
            {
                _isClmContentViewerVisible = value;
                OnPropertyChanged("IsClmContentViewerVisible");
            }
        }

        public LogicalPresentation ParentPres
        {
            get
            {
                return _parentPres;
            }
        }

        private DateTime CurrentSlideStartViewTime
        {
            get
            {
                return _currentSlideStartViewTime;
            }
            set
            {
                SetProperty<DateTime>(ref _currentSlideStartViewTime, value);
            }
        }

        public bool IsNavigationDisabled
        {
            get
            {
                return _isNavigationDisabled;
            }
            set
            {
                SetProperty<bool>(ref _isNavigationDisabled, value);
            }
        }

        LogicalPresentation IViewedSubpresentations.CurrentPres
        {
            get
            {
                return Pres;
            }
        }

        /// <summary>
        /// Pres is assigned before _clmPlayer, so its remote switch returns false immediately. Null
        /// sub-presentation and all-presentation lists become empty lists; sharedResourceKeyMsgs
        /// may stay null. The history stack gets a capacity of 10.
        /// </summary>
        public VMRemoteClmContentViewer(
            LogicalPresentation pres,
            int startingIndex,
            IEnumerable<LogicalPresentation> subPresentations,
            IEnumerable<LogicalKeyMessage> sharedResourceKeyMsgs,
            IKeyMessageTracker slideManager,
            IEnumerable<LogicalPresentation> allPresentations,
            IFileSystemService fileSystemService,
            ILogUtils logUtils,
            IMultiProductPresentationsHelper multiProductPresentationHelper,
            IPresentModeNavigationControls presentModeNaviControls,
            VMRemoteClmPlayer clmPlayer,
            IEventAggregator eventAggregator,
            IMinSlideViewingDuration slideViewingDuration,
            IMessageService messageService)
        {
            this._keyMessageTracker = slideManager;
            this.Pres = pres;
            this._logUtils = logUtils;
            this._fileSystemService = fileSystemService;
            this._presentModeNaviControls = presentModeNaviControls;
            _clmPlayer = clmPlayer;
            _eventAggregator = eventAggregator;
            _messageService = messageService;
            _slideViewingDuration = slideViewingDuration;
            ContentIndex = startingIndex;
            _stackLastSlides = new MelneDor.Common.Applications.Infrastructure.Helpers.LimitedCapacityStack<LastSlide>(10);
            if (subPresentations == null)
            {
                subPresentations = new List<LogicalPresentation>();
            }
            if (allPresentations == null)
            {
                allPresentations = new List<LogicalPresentation>();
            }
            _subPresentations = subPresentations;
            _allPresentations = allPresentations;
            _sharedResourceKeyMsgs = sharedResourceKeyMsgs;
            _multiProductPresentationHelper = multiProductPresentationHelper;
            // Unsubscribing the same handler before subscribing keeps this instance from being
            // registered twice on the pause event.
            _eventAggregator.GetEvent<PauseViewingSlideEvent>().Unsubscribe(OnPauseViewingSlideEvent);
            _eventAggregator.GetEvent<PauseViewingSlideEvent>().Subscribe(OnPauseViewingSlideEvent);

            // Runs OnCurrentSlideStart on the main scheduler whenever the slide start time
            // changes, including the initial value that WhenAnyValue emits on subscription.
            this.WhenAnyValue(x => x.CurrentSlideStartViewTime)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    OnCurrentSlideStart();
                });

        }

        /// <summary>
        /// Re-enables navigation first. Only inside a sub-presentation with unviewed slides does it
        /// disable navigation again and start a timer of MinDurationTimeout seconds. With a timeout
        /// of 5, the buttons stay disabled for 5 seconds after each new slide.
        /// </summary>
        private void OnCurrentSlideStart()
        {
            IsNavigationDisabled = false;
            if (!_isSubPres || isAllSubPresSlidesViewed())
            {
                return;
            }

            IsNavigationDisabled = true;
            // Any earlier timer is stopped first so its Tick cannot re-enable navigation early for
            // the new slide.
            StopCurrentSlideDurationTimer();
            _currentSlideDurationTimer = new DispatcherTimer();
            _currentSlideDurationTimer.Interval = TimeSpan.FromSeconds(_slideViewingDuration.MinDurationTimeout);
            _currentSlideDurationTimer.Tick += OnSlideMinDuration;
            _currentSlideDurationTimer.Start();
        }

        /// <summary>
        /// One-shot: the first tick stops and discards the timer, then lifts the navigation block.
        /// </summary>
        private void OnSlideMinDuration(object sender, object o)
        {
            StopCurrentSlideDurationTimer();
            IsNavigationDisabled = false;
        }

        /// <summary>
        /// Unhooks Tick before dropping the reference, so a stopped timer no longer calls back into
        /// this instance.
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

        public void UpdateSubPresentations(IEnumerable<LogicalPresentation> subPresentations)
        {
            // Null becomes an empty list so later lookups by Id do not run on null.
            _subPresentations = subPresentations ?? new List<LogicalPresentation>();
        }

        /// <summary>
        /// Replaces the three lists without rebuilding ContentItems. The items shown keep their old
        /// sub-presentation links until the next presentation switch.
        /// </summary>
        public void UpdataData(IEnumerable<LogicalKeyMessage> sharedResourceKeyMsgs, 
                               IEnumerable<LogicalPresentation> subPresentations, 
                               IEnumerable<LogicalPresentation> allPresentations)
        {
            if (subPresentations == null)
            {
                subPresentations = new List<LogicalPresentation>();
            }
            if (allPresentations == null)
            {
                allPresentations = new List<LogicalPresentation>();
            }
            _subPresentations = subPresentations;
            _allPresentations = allPresentations;
            _sharedResourceKeyMsgs = sharedResourceKeyMsgs;
        }

        private void OnPauseViewingSlideEvent()
        {
            PauseViewingSlide();
        }

        /// <summary>
        /// Gets a browser from the factory and wires its callbacks before calling Init. A null
        /// browser or an exception is logged, and WebBrowser may then stay null.
        /// </summary>
        public void InitBrowser()
        {
            try
            {
                WebBrowser = BrowserFactory.GetRemoteClmBrowser(Logger, _fileSystemService, _presentModeNaviControls);
                if(WebBrowser == null)
                {
                    Logger.Error("Unable to init browser");
                    return;
                }
                WebBrowser.NavigationCompleted = navigationComplete;
                WebBrowser.NavigationStarting = navigationStarting;
                WebBrowser.WebMessageReceived = OnWebMessageReceived;
                WebBrowser.Init();
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        private LogicalPresentation getCurrentPresentation()
        {
            return Pres;
        }

        private LogicalKeyMessage getCurrentKeyMessage()
        {
            return CurrentKeyMessage;
        }

        public void GoToSlide(int index)
        {
            // Default parameters: no forced return to the parent and no skipped checks.
            GoToSlide(index, new SubPresentationParams());
        }

        public void GoToSlide(int index, SubPresentationParams subPresentationParams)
        {
            // When asked to leave the sub-presentation first, the current slide is marked viewed
            // and the parent is restored. The index then applies to the parent's item list.
            if (_isSubPres && subPresentationParams.GoToParentPresBeforeNavigate)
            {
                markSlideAsViewed();
                GoToParentPres();
            }
            GoToSlide(index, false, subPresentationParams);
        }

        /// <summary>
        /// Core navigation. Unless skipMinTimeCheck is set, it stops when the minimum viewing time
        /// has not passed. It marks the slide being left as viewed, then ignores an out-of-range
        /// index silently. A top-level item that links a sub-presentation enters it instead of
        /// showing the item, unless it counts as viewed and the check is not skipped. Exceptions
        /// are logged.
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
                    VmRemoteClmContentItem item = ContentItems[index];
                    if (!_isSubPres && item.HasSubPresentation)
                    {
                        if (subPresentationParams.SkipIsSubPresentationViewedCheck || !isSubPresViewed(item))
                        {
                            LogicalPresentation subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(item.Sub_Presentation_vod__c));
                            GoToSubPres(subPres, index, subPresentationParams.SkipSubPresNextRequiredSlideCheck);
                            return;
                        }
                    }

                    // Marshalled to the UI thread because navigateToIndex sets bound properties
                    // and starts the DispatcherTimer.
                    DispatcherHelper.CheckBeginInvokeOnUi(() => { navigateToIndex(index, subPresentationParams.SkipSubPresNextRequiredSlideCheck); });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Inside a sub-presentation, the requested index is replaced by the next unviewed one
        /// unless the check is skipped. With viewed flags [T,F,T,F], a request for 2 becomes 3.
        /// When nothing is left the result is -1, and the method returns false without navigating.
        /// </summary>
        private bool navigateToIndex(int index, bool skipSubPresNextRequiredSlideCheck)
        {
            if (_isSubPres && !skipSubPresNextRequiredSlideCheck)
            {
                index = GetIndexOfNextRequiredSlide(index);
            }
            if (!isValidIndex(index))
            {
                return false;
            }
            // History is pushed only on an actual index change, so reselecting the current slide
            // adds no entry.
            if (index != ContentIndex)
            {
                UpdateLastSlide();
            }

            // ContentIndex must be set before CLMContent, because the CLMContent setter sends
            // ContentIndex to the remote presenter.
            ContentIndex = index;
            CLMContent = ContentItems[ContentIndex];

            slideChangedUpdate();
            // Changing the start time triggers OnCurrentSlideStart through the subscription made
            // in the constructor.
            CurrentSlideStartViewTime = DateTime.Now;
            _keyMessageTracker.StartViewingNewSlide(CLMContent.KeyMessage, _pres);
            // The last argument is true only the first time this instance opens a given
            // presentation id, since the set below is never cleared here.
            NewSlide?.Invoke(_pres?.Id, _pres?.MobileId, CLMContent.KeyMessage.KeyMessageId, CLMContent.GetMediaTypeSting(), !_lastOpenedStampedPresentationIds.Contains(_pres?.Id));
            _lastOpenedStampedPresentationIds.Add(_pres?.Id);
            SlideChanged?.Invoke(null, null);
            return true;
        }

        private HashSet<string> _lastOpenedStampedPresentationIds = new HashSet<string>();

        /// <summary>
        /// Pushes the slide being left, identified by the current presentation and index. Skipped
        /// while the lock is set or while back navigation is blocked for the sub-presentation.
        /// </summary>
        private void UpdateLastSlide()
        {
            if (SkipLastSlideUpdateLock.isSet() ||
                IsLastSlideDisabledForSubPres ||
                _stackLastSlides == null)
            {
                return;
            }

            if (ContentIndex >= 0)
            {
                _stackLastSlides.Push(new LastSlide() { _presId = _pres.Id, _slideIdx = ContentIndex });
            }
        }

        /// <summary>
        /// Replaces ContentItems with fresh items built from the presentation's existing slides.
        /// </summary>
        private void buildContentItems(LogicalPresentation pres)
        {
            ContentItems = new List<VmRemoteClmContentItem>();
            foreach (LogicalPresentationSlide slide in pres.ExistingPresentationSlides)
            {
                AddSlide(slide);
            }
        }

        private void AddSlide(LogicalPresentationSlide slide)
        {
            // Each item receives the session and browser as they are at build time. In Init the
            // session is created only after the items are built.
            VmRemoteClmContentItem item = new VmRemoteClmContentItem(this._remoteClmSession, slide.KeyMessage, this._fileSystemService);
            if (item != null && !String.IsNullOrEmpty(slide.SubPresentationId))
            {
                item.Sub_Presentation_vod__c = slide.SubPresentationId;
            }

            item.Init(WebBrowser);
            // Viewed state comes from the tracker at build time; later changes are made on the
            // item by markSlideAsViewed.
            item.IsViewed = IsKeyMsgViewed(item.KeyMessage.KeyMessageId);
            ContentItems.Add(item);
        }

        /// <summary>
        /// In call mode the call-level tracker from the service locator answers instead of this
        /// instance's tracker.
        /// </summary>
        public bool IsKeyMsgViewed(string id)
        {
            if (CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().IsCallModeEnabled)
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallKeyMessageTracker>().IsKeyMsgViewed(id);
            }

            return _keyMessageTracker.IsKeyMsgViewed(id);
        }

        /// <summary>
        /// Index of the first unviewed item, or -1 when all are viewed. With flags [T,T,F,F] it
        /// returns 2; GoToSubPres turns -1 into 0.
        /// </summary>
        protected int getSubPresStartingIndex()
        {
            VmRemoteClmContentItem item = ContentItems.FirstOrDefault(x => !x.IsViewed);
            if (item == null)
            {
                return -1;
            }
            return ContentItems.IndexOf(item);
        }

        /// <summary>
        /// Pushes the slide being left, then, inside the lock, loads the sub-presentation and picks
        /// its start slide. A negative initialSlideIndex means the first unviewed slide is used.
        /// </summary>
        public void GoToSubPres(LogicalPresentation subPres, int subPresParentSlideIndex, bool skipSubPresNextRequiredSlideCheck, int initialSlideIndex = -1)
        {
            UpdateLastSlide();
            using (new SkipLastSlideUpdateLock()) 
            {
                buildContentItems(subPres);
                // Keeps the index inside the new, possibly shorter, list until GoToSlide selects
                // the real start slide.
                ContentIndex = 0;
                if (initialSlideIndex < 0)
                {
                    initialSlideIndex = getSubPresStartingIndex();
                    initialSlideIndex = (initialSlideIndex < 0 ? 0 : initialSlideIndex);
                }
                // The parent and entry slide are recorded only when the current presentation is
                // not itself a listed sub-presentation. Moving from one sub-presentation to
                // another therefore keeps the original parent and entry index.
                if (!_subPresentations.Contains(_pres))
                {
                    _isSubPres = true;
                    _subPresParentSlideIndex = subPresParentSlideIndex;
                    _parentPres = _pres;
                }
                Pres = subPres;
                // The minimum-time check is skipped because the slide just left belongs to another
                // presentation.
                GoToSlide(initialSlideIndex, true, new SubPresentationParams(skipSubPresNextRequiredSlideCheck));
                PresentationChangedDelegate del = PresentationChanged;
                if (del != null)
                {
                    del(subPres, true);
                }
            }
        }

        /// <summary>
        /// Does not navigate here. It publishes a GoToSlideEvent with the target id, slide index
        /// and the current presentation id, for a subscriber to handle.
        /// </summary>
        public void GoToPresentation(LogicalPresentation pres, int initialSlideIndex)
        {
            _eventAggregator.GetEvent<GoToSlideEvent>().Publish(new GoToSlideRequest(pres.Id, initialSlideIndex, _pres.Id, true));
        }

        /// <summary>
        /// Parent slide from which the current sub-presentation was entered; GoToParentPres returns
        /// to it unless told otherwise.
        /// </summary>
        private int _subPresParentSlideIndex = -1;
        /// <summary>
        /// Records the sub-presentation as viewed when all its slides are viewed, then rebuilds the
        /// parent's items. The target slide is the one for parentKeyMsgId if found, else
        /// parentSlideOverride if non-negative, else the stored entry index. An unknown key message
        /// id gives -1 and so falls back to the stored entry index.
        /// </summary>
        public void GoToParentPres(int parentSlideOverride = -1, string parentKeyMsgId = "")
        {
            UpdateLastSlide();
            if (isAllSubPresSlidesViewed())
            {
                markSubPresAsViewed(_pres.Id);
            }
            using (new SkipLastSlideUpdateLock())
            { 
                // Cleared before GoToSlide, so the parent's rules apply. If the sub-presentation
                // still does not count as viewed, landing on its entry slide enters it again.
                _isSubPres = false;
                buildContentItems(_parentPres);
                Pres = _parentPres;
                _parentPres = null;
                if (!String.IsNullOrWhiteSpace(parentKeyMsgId))
                {
                    parentSlideOverride = SlideIdxFromKeyMsgId(parentKeyMsgId);
                }
                GoToSlide(parentSlideOverride >= 0 ? parentSlideOverride : _subPresParentSlideIndex);
                PresentationChangedDelegate del = PresentationChanged;
                if (del != null)
                {
                    del(_pres, false);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first item whose key message id matches. It returns -1 when
        /// none matches, because IndexOf(null) finds nothing.
        /// </summary>
        private int SlideIdxFromKeyMsgId(string keyMsgId)
        {
            if(!String.IsNullOrWhiteSpace(keyMsgId))
            {
                var newIndex = ContentItems.Where(x => x.KeyMessage.KeyMessageId.Equals(keyMsgId)).FirstOrDefault();
                return ContentItems.IndexOf(newIndex);
            }

            return -1;
        }

        protected bool isSubPresViewed(VmRemoteClmContentItem item)
        {
            // An item whose sub-presentation id is not in the list passes a null id on to
            // IsSubPresViewed.
            LogicalPresentation subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(item.Sub_Presentation_vod__c));
            return IsSubPresViewed(subPres?.Id);
        }

        /// <summary>
        /// In call mode, a sub-presentation also counts as viewed when every one of its slides has
        /// a viewed key message; that result is then stored with the call tracker. Outside call
        /// mode only this instance's tracker is asked.
        /// </summary>
        public bool IsSubPresViewed(string subPresId)
        {
            if (CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().IsCallModeEnabled)
            {
                ICallKeyMessageTracker callKeyMessageTracker = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallKeyMessageTracker>();
                bool subPresViewed = callKeyMessageTracker.IsSubPresViewed(subPresId);
                if (!subPresViewed)
                {
                    LogicalPresentation subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(subPresId));
                    if (subPres != null && subPres.ExistingPresentationSlides.All(x => callKeyMessageTracker.IsKeyMsgViewed(x.KeyMessage.KeyMessageId)))
                    {
                        callKeyMessageTracker.MarkSubPresAsViewed(subPres.Id);
                        subPresViewed = true;
                    }
                }

                return subPresViewed;
            }

            return _keyMessageTracker.IsSubPresViewed(subPresId);
        }


        /// <summary>
        /// Ignores a null or empty id; tracker exceptions are logged and swallowed.
        /// </summary>
        protected void markSubPresAsViewed(string subPresId)
        {
            try
            {
                if (string.IsNullOrEmpty(subPresId))
                {
                    return;
                }
                _keyMessageTracker.MarkSubPresAsViewed(subPresId);

            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public bool IsPresentationValidToGoTo(LogicalPresentation pres)
        {
            return isPresentationDownloaded(pres);
        }

        /// <summary>
        /// A presentation counts as downloaded when none of its slides reports its key message as
        /// not downloaded.
        /// </summary>
        private bool isPresentationDownloaded(LogicalPresentation pres)
        {
            return !pres.ExistingPresentationSlides.Any(x => ClmUtils.IsKeyMessageNotDownloaded(x.KeyMessage, _fileSystemService));
        }

        /// <summary>
        /// Inside an unfinished sub-presentation navigation is allowed only once the minimum
        /// duration has passed. The whole elapsed time in seconds is passed, so 1 minute 5
        /// seconds is checked as 65.
        /// </summary>
        private bool isNavigationAllowed()
        {
            if (!_isSubPres || isAllSubPresSlidesViewed())
            {
                return true;
            }

            // Duration() takes the absolute elapsed time, and the cast drops fractions: 65.9
            // seconds is checked as 65.
            return _slideViewingDuration.IsMinDuration((int)((DateTime.Now - CurrentSlideStartViewTime).Duration()).TotalSeconds);
        }

        /// <summary>
        /// Only inside a sub-presentation and outside the lock; ContentIndex must point to a valid
        /// item.
        /// </summary>
        private void markSlideAsViewed()
        {
            if (_isSubPres && !SkipLastSlideUpdateLock.isSet())
            {
                ContentItems[ContentIndex].IsViewed = true;
            }
        }

        private bool isAllSubPresSlidesViewed()
        {
            // Checks the current item list whatever presentation it belongs to; an empty list
            // counts as all viewed.
            return ContentItems.All(x => x.IsViewed);
        }

        /// <summary>
        /// Searches forward from currentIndex inclusive, then wraps to the start. With flags
        /// [F,T,T,T] and currentIndex 2, the first loop finds nothing, and the wrap returns 0. All
        /// viewed gives -1; an invalid index is returned unchanged.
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
                {
                    return i;
                }
            }
            for (int i = 0; i < ContentItems.Count; i++)
            {
                if (!ContentItems[i].IsViewed)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Pops one history entry inside the lock, so the navigation it causes pushes nothing back.
        /// Same presentation: select the slide. Parent: return to it at that slide. Listed
        /// sub-presentation: enter it at that slide with the required-slide check skipped. Any
        /// other presentation: prepare it and publish the jump.
        /// </summary>
        public void GoToLastSlide()
        {
            markSlideAsViewed();
            if (IsLastEnabled)
            {
                using (new SkipLastSlideUpdateLock())
                {
                    LastSlide last = _stackLastSlides.Pop();
                    if (last._presId != _pres.Id)
                    {
                        if (_parentPres != null && _parentPres.Id == last._presId)
                        {
                            GoToParentPres(last._slideIdx);
                        }
                        else
                        {
                            LogicalPresentation subPres = _subPresentations.FirstOrDefault(x => x.Id.Equals(last._presId));
                            if (subPres != null)
                            {
                                // The current index is recorded as the slide to return to from the
                                // re-entered sub-presentation.
                                GoToSubPres(subPres, ContentIndex, true, last._slideIdx);
                            }
                            else
                            {
                                LogicalPresentation presToGoTo = _allPresentations.FirstOrDefault(x => x.Id.Equals(last._presId));
                                if (presToGoTo != null)
                                {
                                    if (presToGoTo != null && PrepPresFunction != null)
                                    {
                                        presToGoTo = PrepPresFunction(presToGoTo);
                                    }
                                    GoToPresentation(presToGoTo, last._slideIdx);
                                }
                            }
                        }
                    }
                    else
                    {
                        GoToSlide(last._slideIdx, new SubPresentationParams(true));
                    }
                }
            }
        }

        /// <summary>
        /// Marks the current slide viewed first so it counts. Inside a sub-presentation, it returns
        /// to the parent once all slides are viewed, else jumps to the next unviewed one. With
        /// flags [F,T,F] at index 0, marking gives [T,T,F] and the jump goes to 2. Outside, it
        /// advances by one when enabled.
        /// </summary>
        public void GoToNextSlide()
        {
            markSlideAsViewed();
            if (_isSubPres)
            {
                if (isAllSubPresSlidesViewed())
                {
                    GoToParentPres();
                }
                else
                {
                    GoToSlide(GetIndexOfNextRequiredSlide(ContentIndex));
                }

                return;
            }

            if (IsNextEnabled)
            {
                GoToSlide(ContentIndex + 1);
            }
        }

        /// <summary>
        /// Never moves inside a sub-presentation, since IsPrevEnabled is false there.
        /// </summary>
        public void GoToPrevSlide()
        {
            markSlideAsViewed();
            if (IsPrevEnabled)
            {
                GoToSlide(ContentIndex - 1);
            }
        }

        /// <summary>
        /// Resolves a slide request in this order. A single parameter searches the current list. A
        /// presentation matching the current one by id searches the current list. A matching listed
        /// sub-presentation is entered at the found slide. Any other presentation with slides goes
        /// through multi-product selection and is published as a jump.
        /// </summary>
        public void GoToSlide(VMTortenexApi.GotoSlideParams param)
        {
            if (param == null || !param.IsValidParams)
            {
                return;
            }
            if (param.IsSingleParam)
            {
                var goToSlide = getGotoSlideIndex(param, ContentItems.Select(x => x.KeyMessage).ToList());

                if (goToSlide >= 0)
                {
                    GoToSlide(goToSlide);
                }

                return;
            }
            LogicalPresentation presentationToGoTo = getPresentationToGoTo(param, false);
            if (presentationToGoTo?.Id?.Equals(_pres.Id) == true)
            {
                // When no slide matches, -1 reaches GoToSlide, which ignores it as an invalid
                // index.
                GoToSlide(getGotoSlideIndex(param, ContentItems.Select(x => x.KeyMessage).ToList()));
            }
            else
            {
                LogicalPresentation subPres = null;
                if (!string.IsNullOrEmpty(param.PresentationId))
                {
                    // Ids are compared case-insensitively, with a null PresentationId on a
                    // sub-presentation treated as empty.
                    subPres = _subPresentations.Where(x => String.Compare(param.PresentationId, x.PresentationId ?? String.Empty, true) == 0).FirstOrDefault();
                }
                else if (!string.IsNullOrEmpty(param.PresentationVaultExternalId))
                {
                    subPres = _subPresentations.Where(x => String.Compare(param.PresentationVaultExternalId, x.VaultExternalId ?? String.Empty, true) == 0).FirstOrDefault();
                }
                if (subPres != null)
                {
                    int slide = getGotoSlideIndex(param, subPres.ExistingPresentationSlides.Select(x => x.KeyMessage).ToList());

                    if (slide >= 0)
                    {
                        // The entry slide is the first current item that links this
                        // sub-presentation, or -1 when the current list has none.
                        GoToSubPres(subPres, ContentItems.IndexOf(ContentItems.Where(x => !String.IsNullOrEmpty(x.Sub_Presentation_vod__c) && x.Sub_Presentation_vod__c.Equals(subPres.Id)).FirstOrDefault()), true, slide);
                    }

                    return;
                }

                presentationToGoTo = getPresentationToGoTo(param, true);
                if (isValidPres(presentationToGoTo))
                {
                    int slide = getGotoSlideIndex(param, presentationToGoTo.ExistingPresentationSlides.Select(x => x.KeyMessage).ToList());
                    if (slide >= 0)
                    {
                        if (isPresentationToGoToParentPres(presentationToGoTo))
                        {
                            // Leaving toward the parent by a published jump bypasses
                            // GoToParentPres. So the sub-presentation is recorded as viewed and
                            // its state is dropped here when all its slides are viewed.
                            markSlideAsViewed();
                            if (isAllSubPresSlidesViewed())
                            {
                                markSubPresAsViewed(_pres.Id);
                                _isSubPres = false;
                                _parentPres = null;
                            }
                        }
                        GoToPresentation(presentationToGoTo, slide);
                    }
                    return;
                }
            }
        }

        public void RefreshCurrentSlide()
        {
            CLMContent?.Refresh();
        }

        /// <summary>
        /// Valid only when non-null with at least one existing slide.
        /// </summary>
        protected bool isValidPres(LogicalPresentation pres)
        {
            if (pres == null || pres.ExistingPresentationSlides == null)
            {
                return false;
            }
            else if (pres.ExistingPresentationSlides.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// gotoSlide matches PresentationId and gotoSlideV2 matches VaultExternalId, both
        /// case-insensitively with null fields treated as empty. Without multi-product matching the
        /// first match wins. With it, the helper picks one using the current key message and the
        /// player's XamlRoot. The result passes through PrepPresFunction when set. Any other type
        /// or an empty list gives null.
        /// </summary>
        protected LogicalPresentation getPresentationToGoTo(VMTortenexApi.GotoSlideParams param, bool useMultiProductMatching)
        {
            if (param == null || _allPresentations == null || _allPresentations.Count() == 0)
            {
                return null;
            }
            LogicalPresentation returnValue = null;
            switch (param.Type)
            {
                case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlide:
                    if (!string.IsNullOrEmpty(param.PresentationId))
                    {
                        var lPres = _allPresentations.Where(x => String.Compare(param.PresentationId, x.PresentationId ?? String.Empty, true) == 0);
                        if (useMultiProductMatching)
                        {
                            returnValue = _multiProductPresentationHelper.SelectOne(CurrentKeyMessage, lPres, _clmPlayer?.RemoteClmPlayerPage?.XamlRoot, true);
                        }
                        else
                        {
                            returnValue = lPres.FirstOrDefault();
                        }
                    }
                    break;
                case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlideV2:
                    if (!string.IsNullOrEmpty(param.PresentationVaultExternalId))
                    {
                        var lPres2 = _allPresentations.Where(x => String.Compare(param.PresentationVaultExternalId, x.VaultExternalId ?? String.Empty, true) == 0);
                        if (useMultiProductMatching)
                        {
                            returnValue = _multiProductPresentationHelper.SelectOne(CurrentKeyMessage, lPres2, _clmPlayer?.RemoteClmPlayerPage?.XamlRoot, false);
                        }
                        else
                        {
                            returnValue = lPres2.FirstOrDefault();
                        }
                    }
                    break;
            }
            if (returnValue != null && PrepPresFunction != null)
            {
                returnValue = PrepPresFunction(returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the first matching index or -1. gotoSlide compares KeyMessage with MediaFileName
        /// or KeyMessageId; gotoSlideV2 compares Slide with VaultExternalId. Comparison ignores
        /// case, so "Intro.ZIP" matches "intro.zip".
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
                        if (String.Compare(param.KeyMessage, items[i]?.MediaFileName ?? String.Empty, true) == 0 ||
                            String.Compare(param.KeyMessage, items[i]?.KeyMessageId ?? String.Empty, true) == 0)
                        {
                            return i;
                        }
                        break;
                    case VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlideV2:
                        if (String.Compare(param.Slide, items[i]?.VaultExternalId ?? String.Empty, true) == 0)
                        {
                            return i;
                        }
                        break;
                }
            }
            return -1;
        }

        internal void ResetContent()
        {
            // Going through the setter deactivates the current item and sends the remote slide
            // update.
            CLMContent = null;
        }

        /// <summary>
        /// True only when a parent is recorded and its Id equals the target's non-empty Id.
        /// </summary>
        protected bool isPresentationToGoToParentPres(LogicalPresentation presentationToGoTo)
        {
            if (String.IsNullOrEmpty(presentationToGoTo?.Id))
            {
                return false;
            }
            else if (_parentPres != null)
            {
                return _parentPres?.Id?.Equals(presentationToGoTo.Id) == true;
            }
            return false;
        }

        /// <summary>
        /// Fire-and-forget: each slide change starts its own one-second delay before resetting
        /// AlreadySwiped.
        /// </summary>
        private async void slideChangedUpdate()
        {
            await Task.Delay(1000);
            AlreadySwiped = false;
        }

        /// <summary>
        /// Also false while ContentItems is null, for example after CleanUp.
        /// </summary>
        protected bool isValidIndex(int index)
        {
            return (index >= 0 && ContentItems != null && index < ContentItems.Count);
        }


        /// <summary>
        /// Pauses tracking for the current slide; this is also the handler for
        /// PauseViewingSlideEvent.
        /// </summary>
        public void PauseViewingSlide()
        {
            if (CLMContent != null)
            {
                _keyMessageTracker.PauseViewingSlide(CLMContent.KeyMessage, _pres);
            }
        }

        /// <summary>
        /// Resumes tracking for the current slide of the current presentation; does nothing without
        /// a current item.
        /// </summary>
        public async Task ResumeViewingSlide()
        {
            if (CLMContent != null)
            {
                await _keyMessageTracker.ResumeViewingSlide(CLMContent.KeyMessage, _pres);
            }
        }

        public void DisableContent()
        {
            // Requires a current item; CLMContent is read without a null check.
            CLMContent.DisableContent();
        }

        internal void SlideRotate(RotateAction rotateAction)
        {
            // Rotation is ignored while the player's slide tray is open.
            if(ClmPlayer != null && ClmPlayer.IsSlideTrayOpen)
            {
                return;
            }
            CLMContent?.Rotate(rotateAction);
        }

        /// <summary>
        /// Drops the session reference without calling anything on it. It unhooks
        /// NavigationCompleted, disposes the browser, cleans up every item and clears the
        /// delegates. Afterwards ContentItems is null, so IsNextEnabled and isValidIndex report
        /// false.
        /// </summary>
        internal async Task CleanUp()
        {
            try
            {
                if(_remoteClmSession != null)
                {
                    _remoteClmSession = null;
                }

                if(WebBrowser != null)
                {
                    WebBrowser.NavigationCompleted = null;
                }
                WebBrowser?.Dispose();
                WebBrowser = null;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
            foreach (VmRemoteClmContentItem item in ContentItems)
            {
                item.CleanUp();
            }
            ContentItems.Clear();
            ContentItems = null;
            NewSlide = null;
            _clmPlayer = null;
            _cLMContent = null;
            PresentationChanged = null;
            PrepPresFunction = null;
            PrepSubPresFunction = null;
            _presentModeNaviControls = null;
        }

        private async Task CreateRemoteClmSession()
        {
            // The session is taken at most once while this instance holds one; CleanUp clears it.
            if (_remoteClmSession != null)
            {
                return;
            }

            _remoteClmSession = _clmPlayer.RemoteClmSession;

            // Assigning the handlers replaces any previously set on the shared session with this
            // instance's methods.
            _remoteClmSession.PresenterStateHandler = OnRemoteClmPresenterStateChange;
            _remoteClmSession.SlideChangedHandler = OnRemoteClmPresenterSlideChanged;

            // Page setup runs on the UI thread of the player's parent window.
            await _clmPlayer.ParentWindow.RunOnUIAsync(async () => await InitRemoteClmPage());
        }

        private async void OnBrowserReady(object sender, EventArgs e)
        {
            // Unhooked first, so the retry runs once per ready signal.
            WebBrowser.BrowserReady -= OnBrowserReady;

            await InitRemoteClmPage();
        }

        private async Task InitRemoteClmPage()
        {
            // Continue init when browser is ready.
            if (WebBrowser.IsBrowserReady() == false)
            {
                // Removing before adding keeps a single subscription when this path runs more than
                // once before the browser is ready.
                WebBrowser.BrowserReady -= OnBrowserReady;
                WebBrowser.BrowserReady += OnBrowserReady;
                return;
            }

            // Session should be opened at this point.

            if (_remoteClmSession?.IsOpen != true)
            {
                return;
            }

            if (_isRemoteClmPageInitialized)
            {
                // Only need to init once per connection.
                return;
            }

            // Set before the awaits, so a second call during setup returns at the check above.
            _isRemoteClmPageInitialized = true;

            // Send presentation info to the hosted Remote Clm Presenter.
            await SwitchRemoteClmPresentation(Pres);

            // Start initial slide.
            GoToSlide(ContentIndex);

            // Load Remote Clm Presenter.
            var presenterUrl = _remoteClmSession.GetPresenterUrl();

            var presenterUri = new Uri(presenterUrl);
            // Keeps only scheme, authority and path of the presenter URL, dropping query and
            // fragment.
            _remoteClmPresenterUrlPath = presenterUri.GetLeftPart(UriPartial.Path);

            WebBrowser.NavigateToUrl(presenterUrl);
        }

        /// <summary>
        /// Needs the player and an open session. It sends the presentation with all key messages
        /// from the player's shared properties and returns the session's result.
        /// </summary>
        private async Task<bool> SwitchRemoteClmPresentation(LogicalPresentation pres)
        {
            if (ClmPlayer == null || _remoteClmSession?.IsOpen != true)
            {
                return false;
            }

            var presInfo = new RemoteClmPresentationInfo(pres, ClmPlayer?.ShareProperties?.AllKeyMessages);

            return await _remoteClmSession?.OpenPresentation(presInfo);
        }

        private void navigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
        }

        private async void navigationComplete(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the page reports metadata loaded. A presenter not yet connected is
        /// connected; when the session then reports Connected, OnRemoteClmPresenterStateChange
        /// sends the first slide. An already connected presenter gets the first slide directly.
        /// </summary>
        private async Task InitRemoteClmPresentation()
        {
            if (_remoteClmSession == null)
            {
                return;
            }

            if (_remoteClmSession.IsPresenterConnected == false)
            {
                // Send session data needed for communicate to the Remote Presenter web app.
                await _remoteClmSession.ConnectPresenter();

            }else
            {
                // Opening a new presentation during an active session.

                await InitFirstSlide();
            }
        }

        private async void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            // Expects a JSON object with a "type" field. Other JSON values or unknown types fall
            // through the switch without action, and parse errors are logged.
            var messageValue = args?.WebMessageAsJson;
            if (string.IsNullOrEmpty(messageValue))
            {
                return;
            }

            try
            {
                var jsonToken = JsonConvert.DeserializeObject(messageValue) as JObject;
                var typeToken = jsonToken?["type"];
                switch (typeToken?.Value<string>())
                {
                    case "metadata-loaded":
                        await InitRemoteClmPresentation();
                        break;
                    case "go-to-slide":
                        // A missing "data" field yields null, which ProcessJsApiGoToSlideRequest
                        // ignores.
                        ProcessJsApiGoToSlideRequest(jsonToken["data"]);
                        break;
                    case "sync-needed":
                        await OnSyncNeededMessageReceived();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }





        // Remote Clm events

        public async void OnRemoteClmPresenterStateChange(object sender, PresenterStates presenterState)
        {
            // Only the Connected state triggers work; other states are ignored.
            if(presenterState == PresenterStates.Connected)
            {
                await InitFirstSlide();
            }
        }

        /// <summary>
        /// Forces the current index onto the presenter, then gives the browser element pointer
        /// focus on the UI thread.
        /// </summary>
        private async Task InitFirstSlide()
        {
            // send initial selected slide to open
            await UpdateRemoteClmSlideSelection(true);
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(() => WebBrowser.GetBrowserFrameworkElement().Focus(FocusState.Pointer));
        }

        /// <summary>
        /// Sends ContentIndex only while a presenter is connected; otherwise nothing is sent.
        /// </summary>
        private async Task UpdateRemoteClmSlideSelection(bool forceSelection = false)
        {
            if (_remoteClmSession?.IsPresenterConnected == true)
            {
                await _remoteClmSession.GoToSlide(ContentIndex, forceSelection);
            }
        }

        /// <summary>
        /// A mediaFileName field builds a gotoSlide request with an optional presentationId.
        /// Failing that, a slideVaultExternalId field builds a gotoSlideV2 request with an optional
        /// presentation vault id. With neither, nothing happens. A missing optional field becomes
        /// an empty string.
        /// </summary>
        private void ProcessJsApiGoToSlideRequest(JToken dataToken)
        {
            if (dataToken == null)
            {
                return;
            }

            VMTortenexApi.GotoSlideParams goToSlideParams = null;

            if (ParseFieldValue(dataToken, "mediaFileName", out var mediaFileName))
            {
                _ = ParseFieldValue(dataToken, "presentationId", out var presId);

                 goToSlideParams = new VMTortenexApi.GotoSlideParams(VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlide)
                {
                    KeyMessage = mediaFileName,
                    PresentationId = presId
                };
            }
            else if (ParseFieldValue(dataToken, "slideVaultExternalId", out var slideVExtId))
            {
                _ = ParseFieldValue(dataToken, "presentationVaultExternalId", out var presVExtId);

                goToSlideParams = new VMTortenexApi.GotoSlideParams(VMTortenexApi.GotoSlideParams.GoToSlideType.gotoSlideV2)
                {
                    Slide = slideVExtId,
                    PresentationVaultExternalId = presVExtId
                };
            }

            if(goToSlideParams != null)
            {
                // The request is handled on the UI thread of the parent window.
                _clmPlayer.ParentWindow.RunOnUI(() => { GoToSlide(goToSlideParams); });
            }
        }

        /// <summary>
        /// Reports a field as present only when its string value is not null, empty or whitespace;
        /// otherwise it outputs an empty string.
        /// </summary>
        private bool ParseFieldValue(JToken nodeToken, string fieldName, out string fieldValue)
        {
            var valueToken = nodeToken[fieldName];
            if (valueToken != null)
            {
                var value = valueToken.Value<string>();
                if (value != null && !string.IsNullOrWhiteSpace(value))
                {
                    fieldValue = value;
                    return true;
                }
            }

            fieldValue = string.Empty;
            return false;
        }

        // Remote clm connection might already be closed at this point.
        // happens when clm presentation is closed, but the RemoteClmPresenterPage is still loading / unload in progress.
        // A new clm presentation/RemoteClmPresenterPage might have already been created.
        // Or Remote Connection shutdown after receiving this event.
        public void OnRemoteClmPresenterSlideChanged(object sender, int slideIdx)
        {
            // An index equal to the one shown is ignored. Inside a sub-presentation the remote
            // index is not used; the viewer advances to the next required slide or returns to the
            // parent.
            _clmPlayer.ParentWindow.RunOnUI(() =>
            {
                // Update the local slide if available.
                if (_remoteClmSession?.IsPresenterConnected == true && slideIdx != ContentIndex)
                {
                    if (IsSubPres)
                    {
                        GoToNextSlide();
                    }else
                    {
                        GoToSlide(slideIdx);
                    }
                }
            });
        }

        public async Task OnSyncNeededMessageReceived()
        {
            // The player shows its sync prompt on the UI thread; the method finishes without
            // waiting for the prompt.
            _clmPlayer.ParentWindow.RunOnUI(() =>
            {
                _clmPlayer.ShowSyncNeededPrompt();
            });
        }
    }
}
