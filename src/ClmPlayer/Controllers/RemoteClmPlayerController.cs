/*
 * Opens and drives a remote CLM player for one presentation. The constructor stores the
 * presentation and services. Start then either opens the player at once, when the remote CLM
 * service already has an open session, or asks the send-presentation view model to share and waits
 * for that flow to call OnShareFinished through IShareCaller. OpenRemoteClmPlayer closes any
 * originating local player and builds VMRemoteClmPlayer from the state gathered by Init, the Init*
 * setters and Start, so those calls must come before it for their data to reach the player. It
 * then mirrors the player's modal flag, publishes opened events, navigates to the remote page and
 * reports the presentation as started. Close reports it stopped and closes the player, and
 * OnClosed drops the player and releases the subscriptions.
 */
using ClmPlayer.Interfaces;
using ClmPlayer.Metadata;
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Globalization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common;
using MelneDor.Common.Applications.Events;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using Windows.UI.Popups;

using static ClmPlayer.Controllers.RemoteClmPlayerController;

namespace ClmPlayer.Controllers
{
    public class RemoteClmPlayerController : VMBase, IShareCaller
    {
        /// <summary>
        /// Presentation being played. Its Id feeds PresId, the service start/stop calls and the
        /// close-and-save event, and Close and OnShareFinished dereference it without a null check.
        /// </summary>
        LogicalPresentation _pres;
        IEnumerable<LogicalPresentation> _subPresentations;
        IEnumerable<LogicalPresentation> _allPresentations;
        /// <summary>
        /// Starts as an empty list, so a player created before InitSharedResources still receives a
        /// list. InitSharedResources or UpdateData can later replace it with whatever the caller
        /// passes, including null.
        /// </summary>
        List<LogicalKeyMessage> _sharedResourceKeyMsgs = new List<LogicalKeyMessage>();

        private VMRemoteClmPlayer _vmRemoteClmPlayer;
        private LogUtils _logger = new LogUtils();
        bool _isPresenting;
        /// <summary>
        /// Slide callback from the constructor, handed to the player as NewSlide when it is
        /// created.
        /// </summary>
        NewSlideDelegate _newSlide;

        readonly IMessageService _messageService;
        readonly int _startingIndex;
        /// <summary>
        /// Session id and server URL are set only by Init and copied into the player when it is
        /// created.
        /// </summary>
        String _sessionId;
        String _serverUrl;
        
        private readonly IEventAggregator _eventAggregator;
        private ISendPresentationVM _sendPresentationVM;
        private bool _isClmTestingFeaturesEnabled;
        /// <summary>
        /// The preparation functions are not called here; they are passed unchanged to the player
        /// view model.
        /// </summary>
        private Func<LogicalPresentation, LogicalPresentation> _prepPresFunc;
        private Func<LogicalPresentation, IEnumerable<LogicalPresentation>> _prepSubPresFunc;
        private bool _isStartupLocationCenterScreen;
        private ClmPlayer.ViewModel.VMRemoteClmPlayer.ViewState _windowState;
        private WindowBase _referencingWindow;
        private IShareProperties _sendPresentationProps;
        /// <summary>
        /// Local player to close once the remote player opens; null means there is nothing to
        /// close.
        /// </summary>
        private IVMClmPlayer _vmClmPlayerOrigin;
        private readonly IRemoteClmService _remoteClmService;


        /// <summary>
        /// Cache behind MediaLibraryWindow. It stays null until a resolve yields a WindowBase.
        /// </summary>
        WindowBase _mediaLibraryWindow;
        public ClmPlayer.ViewModel.VMRemoteClmPlayer VMRemoteClmPlayer
        {
            get => _vmRemoteClmPlayer;
        }
        public string PresId
        {
            get
            {
                // Null when no presentation was supplied.
                return _pres?.Id;
            }
        }
        public RemoteClmPlayerController(IEventAggregator eventAggregator, LogicalPresentation pres, bool isPresenting, IMessageService messageService, NewSlideDelegate OnNewSlide = null, int startingIndex = 0)
        {
            _eventAggregator = eventAggregator;
            _pres = pres;
            _isPresenting = isPresenting;
            _newSlide = OnNewSlide;
            _messageService = messageService;
            // Resolved once and used by Close and OpenRemoteClmPlayer. Start resolves the service
            // again on its own to read the session.
            _remoteClmService = ServiceLocator.Current.GetInstance<IRemoteClmService>();
            _startingIndex = startingIndex;
        }

        /// <summary>
        /// Every option is stored before either branch runs, because OpenRemoteClmPlayer reads
        /// them, whether it is called directly here or later from OnShareFinished.
        /// </summary>
        public async Task Start(WindowBase referencingWindow, ISendPresentationVM sendPresentationVM, IShareProperties sendPresentationProps, IVMClmPlayer vmClmPlayerOrigin, bool isClmTestingFeaturesEnabled = false, Func<LogicalPresentation, LogicalPresentation> prepPresFunc = null, Func<LogicalPresentation, IEnumerable<LogicalPresentation>> prepSubPresFunc = null, bool isStartupLocationCenterScreen = false, ClmPlayer.ViewModel.VMRemoteClmPlayer.ViewState windowState = VMRemoteClmPlayer.ViewState.Maximized)
        {
            _logger.Info("Starting CLM Player");
            _referencingWindow = referencingWindow;

            _sendPresentationProps = sendPresentationProps;
            _vmClmPlayerOrigin = vmClmPlayerOrigin;
            _isClmTestingFeaturesEnabled = isClmTestingFeaturesEnabled;
            _prepPresFunc = prepPresFunc;
            _prepSubPresFunc = prepSubPresFunc;
            _isStartupLocationCenterScreen = isStartupLocationCenterScreen;
            _windowState = windowState;

            _sendPresentationVM = sendPresentationVM;

            var remoteClmSession = ServiceLocator.Current.GetInstance<IRemoteClmService>().GetSession();
            // An existing open session is reused, which skips the share flow entirely.
            if (remoteClmSession != null && remoteClmSession.IsOpen)
            {
                OpenRemoteClmPlayer(remoteClmSession);
            }
            else
            {
                // Passes this as the IShareCaller, so the share result comes back through
                // OnShareFinished rather than as this call's result.
                await _sendPresentationVM.Share(sendPresentationProps, this);
            }
        }
        public void Activate(bool fromExternal = false)
        {
            // Does nothing before the player opens or after OnClosed has cleared it.
            this._vmRemoteClmPlayer?.Activate(fromExternal);
        }
        /// <summary>
        /// Called with the media library window. It publishes the window handle with
        /// NOT_PRESENT_MODE, then the controller itself. Handlers are removed before they are added
        /// so a repeated call leaves one subscription each. Exceptions are logged and not rethrown.
        /// </summary>
        private void PublishClmPlayerOpenedEvent(WindowBase window)
        {
            try
            {
                if (window != null)
                {
                    var hwnd = window.WindowHandle;
                    _eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Publish(new ClmPlayerWindowInfo(hwnd, CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE));
                    _eventAggregator.GetEvent<RemoteClmPlayerOpenedEvent>().Publish(this);

                    window.PositionChanged -= Window_LocationChanged;
                    window.PositionChanged += Window_LocationChanged;
                    window.Closed -= Window_Closed;
                    window.Closed += Window_Closed;
                }
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Removes both handlers that PublishClmPlayerOpenedEvent attached once the window reports
        /// it has closed.
        /// </summary>
        private void Window_Closed(object sender, WindowEventArgs args)
        {
            var win = (sender as WindowBase);
            if (win != null)
            {
                CleanUpWindow(win);
            }
        }

        private void CleanUpWindow(WindowBase window)
        {
            if (window != null)
            {
                window.Closed -= Window_Closed;
                window.PositionChanged -= Window_LocationChanged;
            }
        }

        /// <summary>
        /// Republishes the window handle on every move, always with NOT_PRESENT_MODE.
        /// </summary>
        private void Window_LocationChanged(object sender, Windows.Graphics.PointInt32 pointInt32)
        {
            var win = (sender as WindowBase);
            if (win != null)
            {
                _eventAggregator.GetEvent<ClmPlayerLocationChangedEvent>().Publish(new ClmPlayerWindowInfo(win.WindowHandle, CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE));

            }
        }

        /// <summary>
        /// Null until the player has been opened, and null again after OnClosed.
        /// </summary>
        public IKeyMessageTracker GetKeyMessageTracker()
        {
            return _vmRemoteClmPlayer?.KeyMessageTracker;
        }
        /// <summary>
        /// Must run before the player opens for the session data to reach it. The fields are
        /// assigned inside the same try after both loads, so if either load throws, the exception
        /// is logged and the session id and server URL are left unchanged.
        /// </summary>
        public void Init(Dictionary<string, string> msgCache, string sessionId = null, string serverUrl = null, Dictionary<string, Dictionary<string, object>> settingsCache = null)
        {
            try
            {
                MessageManager.LoadMessages(msgCache);
                SettingsManager.LoadSettings(settingsCache);
                _sessionId = sessionId;
                _serverUrl = serverUrl;
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }
        }

        /// <summary>
        /// The service is told the presentation stopped before the player is marked close-confirmed
        /// and closed. Does nothing when no player exists, and failures are logged.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_vmRemoteClmPlayer != null)
                {
                    _remoteClmService.PresentationStarted(_pres.Id, false);
                    _vmRemoteClmPlayer.IsCloseConfirmed = true;
                    _vmRemoteClmPlayer.ParentWindow.PositionChanged -= Window_LocationChanged;
                    _vmRemoteClmPlayer.CloseClmPlayer(false, true);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }
        }
        /// <summary>
        /// Detaches the media library window handlers and clears the player, so Activate,
        /// GetKeyMessageTracker and GetPresHwnd fall back to their defaults. Then it disposes the
        /// Rx subscriptions, including the modal-flag mirror.
        /// </summary>
        public void OnClosed()
        {
            CleanUpWindow(MediaLibraryWindow);
            _vmRemoteClmPlayer = null;
            CleanupRxDisposables();
        }
        public void InitSubPres(IEnumerable<LogicalPresentation> subPresentations)
        {
            _subPresentations = subPresentations;
        }
        public void InitSharedResources(List<LogicalKeyMessage> sharedResourceKeyMsgs)
        {
            _sharedResourceKeyMsgs = sharedResourceKeyMsgs;
        }
        public void InitPresentations(IEnumerable<LogicalPresentation> allPresentations)
        {
            _allPresentations = allPresentations;
        }
        /// <summary>
        /// Stores the three collections, then forwards them to the player, so it requires an opened
        /// player.
        /// </summary>
        public void UpdateData(List<LogicalKeyMessage> sharedResourceKeyMsgs, IEnumerable<LogicalPresentation> subPresentations, IEnumerable<LogicalPresentation> allPresentations)
        {
            InitSubPres(subPresentations);
            InitPresentations(allPresentations);
            InitSharedResources(sharedResourceKeyMsgs);
            _vmRemoteClmPlayer.UpdateData(sharedResourceKeyMsgs, subPresentations, allPresentations);
        }

        /// <summary>
        /// Returns IntPtr.Zero when the player or its parent window is missing, or when reading the
        /// handle throws.
        /// </summary>
        public IntPtr GetPresHwnd()
        {
            try
            {
                return _vmRemoteClmPlayer?.ParentWindow?.WindowHandle ?? IntPtr.Zero;

            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }
            return IntPtr.Zero;
        }
        public void OnShareFinished(bool wasCancelled, ShortLinkResult shortLinkResult)
        {
            // Cancellation, a missing session or a closed session all publish close-and-save for
            // this presentation with true and open no player. When not cancelled, shortLinkResult
            // is dereferenced, so it must be non-null.
            if (wasCancelled || shortLinkResult.RemoteClmSession == null || !shortLinkResult.RemoteClmSession.IsOpen)
            {
                _eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Publish(new ClmPlayerCloseAndSaveParams(_pres.Id, true));
                return;
            }
            OpenRemoteClmPlayer(shortLinkResult.RemoteClmSession);
        }

        /// <summary>
        /// Resolved lazily on first access. If the resolved instance is not a WindowBase, the
        /// property returns null and tries again on the next read.
        /// </summary>
        public WindowBase MediaLibraryWindow
        {
            get
            {
                if (_mediaLibraryWindow == null)
                {
                    if ((CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryWindow>() as WindowBase) is WindowBase win)
                    {
                        _mediaLibraryWindow = win;
                    }
                }
                return _mediaLibraryWindow;
            }
        }

        bool _isShowingModalOrPrompt;
        public bool IsShowingModalOrPrompt
        {
            get => _isShowingModalOrPrompt;
            // Updated from the player's own flag by the subscription set up in
            // OpenRemoteClmPlayer.
            set => SetProperty(ref _isShowingModalOrPrompt, value);
        }

        private void OpenRemoteClmPlayer(IRemoteClmSession remoteClmSession)
        {
            // The origin is flagged as part of the flow before it is closed, so its close runs
            // with that flag already set.
            if (_vmClmPlayerOrigin != null)
            {
                _vmClmPlayerOrigin.IsClosePartOfTheFlow = true;
                _vmClmPlayerOrigin.CloseClmPlayer();
            }
            // Snapshots the controller's current state into the new view model. Sub-presentations,
            // shared resources and all-presentations set after this point reach the player only
            // through UpdateData.
            _vmRemoteClmPlayer = new ClmPlayer.ViewModel.VMRemoteClmPlayer(_eventAggregator, _pres, remoteClmSession, _sendPresentationProps, _isPresenting, MediaLibraryWindow, _startingIndex, _windowState, _messageService, ServiceLocator.Current.GetInstance<ICrmWindowProvider>(), ServiceLocator.Current.GetInstance<ICustomPresentationService>(), _subPresentations, _sharedResourceKeyMsgs, _allPresentations, _isClmTestingFeaturesEnabled, _prepPresFunc, _prepSubPresFunc)
            {
                ReferencingWindow = _referencingWindow,
                NewSlide = _newSlide,
                SessionId = _sessionId,
                ServerUrl = _serverUrl
            };
            // Mirrors the player's modal/prompt flag onto this controller on the main-thread
            // scheduler. The subscription is registered so that CleanupRxDisposables in OnClosed
            // ends it.
            AddRxDisposable(_vmRemoteClmPlayer.WhenAnyValue(x => x.IsShowingModalOrPrompt).ObserveOn(RxApp.MainThreadScheduler).Subscribe(isShowingModalOrPrompt =>
            {
                IsShowingModalOrPrompt = isShowingModalOrPrompt;
            }));
            // The opened events and window handlers are tied to the media library window, not to a
            // window created here.
            PublishClmPlayerOpenedEvent(MediaLibraryWindow);


            var navigationService = ServiceLocator.Current.GetInstance<INavigationServiceBase>();
            // The page receives the player view model as its navigation parameter.
            navigationService.Navigate(typeof(ClmPlayer.View.Controls.RemoteClmPlayerPage), _vmRemoteClmPlayer);

            // Paired with the false call in Close.
            _remoteClmService.PresentationStarted(_pres.Id, true);
        }

        /// <summary>
        /// Signature of the callback stored in _newSlide. stampLastOpened defaults to true.
        /// </summary>
        public delegate void NewSlideDelegate(string presId, string mobilePresId, string keyMessageId, string slideMediaType, bool stampLastOpened = true);
        public delegate void PresentModeChanged(bool presentModeStarted);

        public enum SharingStatus
        {
            NotSharing,
            Sharing,
            Paused
        }

        public enum StartingWindowState
        {
            normal,
            maximized
        }
    }
}
