/*
 * Drives the media library window: it holds the localized labels, the left and bottom navigation
 * item lists, the modal and prompt flags, the navigation pane state and the open player's
 * container page, and it keeps them current as services and player events change. The constructor
 * wires Rx subscriptions to the message service, the user info provider and the call report
 * service, and subscribes handlers to player and presentation events on the event aggregator.
 * InitBottomNavBarItems must run to hook frame navigation and create the bottom bar, and
 * AllNavItems and BottomNavItems stay empty until InitializationComplete is set. Every modal goes
 * through ShowModal, which awaits the modal and then CloseModal. EndCallMode chains modals for
 * account, record type or attendee selection before it ends call mode on the call report service.
 */
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using Prism.Events;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using static Tortenex.CrmDesktop.Common.Features.Universal;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.MarkdownTextBlock;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Presentation.Views;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// Serves as both the media library root and the modal host, so the same ShowModal and
    /// CloseModal pair runs the full-window overlay that the modal flags drive.
    /// </summary>
    public class MediaLibraryRootVM : ViewModelBase, IMediaLibraryRootVM, IMediaLibraryRootVMCommon, IModalHost
    {
        #region Private Vars
        private ICommand _startSharingCommand;
        private ICommand _loadedCommand;
        private ICommand _closedCommand;
		private bool _isSpinning;
		/// <summary>
		/// Stays null until the callback queued by InitBottomNavBarItems runs on the UI thread,
		/// which is why every use goes through null-conditional access.
		/// </summary>
		private IBottomAppBarNavSupport _vmBottomBar;
		private readonly ISyncManager _syncManager;
        private readonly IMessageService _messageService;
        private readonly ILocalizationService _localizationService;
        private readonly IMediaLibraryViewModel _mediaLibraryVM;
        private readonly ICrmWindowProvider _windowProvider;
        /// <summary>
        /// Local navigation items owned by this view model; InitLocalNavBarItems adds the media
        /// library entry here, and AllNavItems splices these items into the bottom bar's items.
        /// </summary>
        private readonly List<INavVM> _navItems = new List<INavVM>();
		/// <summary>
		/// Backs IsShowingModalOrPrompt; the constructor builds it from the latest values of
		/// IsShowingModal and IsShowingPrompt, so it reads true while either one is true.
		/// </summary>
		private readonly ObservableAsPropertyHelper<bool> _isShowingModalOrPrompt;
		private bool _initializationCompete;
        [Reactive] public IModalVM ModalVM { get; set; }
        [Reactive] public bool IsShowingModal { get; private set; }
        [Reactive] public bool IsShowingPrompt { get; set; }
        public bool IsShowingModalOrPrompt => _isShowingModalOrPrompt.Value;
        /// <summary>
        /// Non-interactable entry that AllNavItems always puts last once initialization is
        /// complete; it carries the title and thumbnail of the full-screen modal page and is shown
        /// only while such a page is current.
        /// </summary>
        private MediaLibraryNavVM _modalContextNavVm = new MediaLibraryNavVM() { Title = "Modal Context", IsInteractable = false, NavType = MediaLibraryNavType.ModalContext };
        private string _FetchingPresentationsLabel;
        private string _FileLabel;
        private string _SyncLabel;
        private string _LogOutLabel;
        private string _UpdateNowLabel;
        private string _settingsLabel;
        private string _mediaLabel;
        private string _viewsLabel;
        /// <summary>
        /// Set on each frame navigation by Frame_Navigated and read by UpdateModalPageSelection to
        /// decide which items are visible.
        /// </summary>
        private bool _isNavigatedToModalPage = false;
        public string Title => AppTitle;
        private bool _isFindPresentationVisible;
        private bool _isFindPresentationMode;
        private bool _isPresentModeFindPresentationMode;
        private bool _isMainNavigationPaneVisible = true;
        /// <summary>
        /// Remembers whether the pane was open when it was hidden, so showing it again can restore
        /// that open state.
        /// </summary>
        private bool _lastNavigationPanelOpenState = true;
        private bool _isMainNavigationPaneOpen = true;
        private string _windowTitle = AppTitle;
        private readonly IFileSystemService _fileSystemService;
        private readonly ICallReportService _callReportService;
        private bool _areMainWindowPopupsDisabled = false;
        /// <summary>
        /// Set only in the single-window layout when a player opens and cleared when that same
        /// presentation closes; OnWindowActivated reads it to pause or resume slide viewing.
        /// </summary>
        private IClmPlayerContainerPageVM _currentClmPlayerContainerPageVM;
        /// <summary>
        /// Cached after the first successful lookup in ParentWindow.
        /// </summary>
        private WindowBase _parentWindow;
        #endregion

        #region Properties
        /// <summary>
        /// Call on UIThread only!
        /// </summary>
        public bool IsSpinning
        {
			get { return _isSpinning; }
			set { this.RaiseAndSetIfChangedTS(ref _isSpinning, value); }
		}

		/// <summary>
		/// Call on UIThread only!
		/// </summary>
		public bool InitializationComplete
		{
			get { return _initializationCompete; }
			// The setter doesn't compare old and new values, so every assignment raises both
			// notifications; AllNavItems is named by string but is the same computed list, which
			// only fills once this flag is true.
			set { 
				_initializationCompete = value;
				this.RaisePropertyChanged("AllNavItems");
				this.RaisePropertyChanged(nameof(InitializationComplete));
			}
		}

		/// <summary>
		/// Signal the view that the nav items (tab bar items) have changed.
		/// It is expected that the caller of this method has made changes to the collection.
		/// </summary>
		public void RaiseAllItemsNotification()
		{
			// Queued on the UI dispatcher so callers on any thread can use it; both lists are
			// rebuilt on each read, so raising the notifications is enough to refresh the bound
			// views.
			DispatcherHelper.ForceBeginInvokeOnUi(delegate ()
			{
				this.RaisePropertyChanged(nameof(AllNavItems));
				this.RaisePropertyChanged(nameof(BottomNavItems));
			}, Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal);
		}

		/// <summary>
		/// Null until InitBottomNavBarItems has created and initialized the bottom bar.
		/// </summary>
		public IBottomAppBarNavSupport VmBottomBar { get => _vmBottomBar; }

        public ICommand StartSharingCommand
        {
			get
			{
				return _startSharingCommand;
			}

			set
            {
                this.RaiseAndSetIfChangedTS(ref _startSharingCommand, value);
            }
        }

		public ICommand LoadedCommand
		{
			get
			{
				return _loadedCommand;
			}

			set
			{
				this.RaiseAndSetIfChangedTS(ref _loadedCommand, value);
			}
		}

		public ICommand ClosedCommand
		{
			get
			{
				return _closedCommand;
			}

			set
			{
				this.RaiseAndSetIfChangedTS(ref _closedCommand, value);
			}
		}

		public MediaLibraryNavVM ModalContextNavVm
		{
			get
			{
				return _modalContextNavVm;
			}
			set
			{
				this.RaiseAndSetIfChangedTS(ref _modalContextNavVm, value);
			}
		}

        public IMediaLibraryViewModel MediaLibraryViewModel { get => _mediaLibraryVM; }
        /// <summary>
        /// Null when there is no media library view model, since it reads through the
        /// null-conditional operator.
        /// </summary>
        public IMediaLibraryTopBarViewModel MediaLibraryTopBarViewModel => _mediaLibraryVM?.MediaLibraryTopBarVM;

        /// <summary>
        /// Resolved from the service locator on every access and not cached.
        /// </summary>
        public IClmPlayerService ClmPlayerService => ServiceLocator.Current.GetInstance<IClmPlayerService>();

        public string WindowTitle
        {
            get { return _windowTitle; }
            set { this.RaiseAndSetIfChangedTS(ref _windowTitle, value); }
        }

        public string FetchingPresentationsLabel
        {
			get
            {
                return _FetchingPresentationsLabel;
            }

			set
            {
                this.RaiseAndSetIfChangedTS(ref _FetchingPresentationsLabel, value);
            }
        }
		public string FileLabel
        {
			get
            {
                return _FileLabel;
            }

			set
            {
                this.RaiseAndSetIfChangedTS(ref _FileLabel, value);
            }
        }
        public string SyncLabel
        {
            get
            {
                return _SyncLabel;
            }

            set
            {
                this.RaiseAndSetIfChangedTS(ref _SyncLabel, value);
            }
        }
        public string LogOutLabel
        {
            get
            {
                return _LogOutLabel;
            }

            set
            {
                this.RaiseAndSetIfChangedTS(ref _LogOutLabel, value);
            }
        }
		public string UpdateNowLabel
		{
			get
			{
				return _UpdateNowLabel;
			}

			set
			{
				this.RaiseAndSetIfChangedTS(ref _UpdateNowLabel, value);
			}
		}

		public string SettingsLabel
        {
            get
            {
                return _settingsLabel;
            }

            set
            {
                this.RaiseAndSetIfChangedTS(ref _settingsLabel, value);
            }
        }
		public string MediaLabel
		{
			get
			{
				return _mediaLabel;
			}

			set
			{
				this.RaiseAndSetIfChangedTS(ref _mediaLabel, value);
			}
		}
		public string ViewsLabel
        {
            get
            {
                return _viewsLabel;
            }

            set
            {
                this.RaiseAndSetIfChangedTS(ref _viewsLabel, value);
            }
        }

        public bool IsNavigatedToModalPage
        {
            get
            {
                return _isNavigatedToModalPage;
            }

            set
            {
                this.RaiseAndSetIfChangedTS(ref _isNavigatedToModalPage, value);
            }
        }

        /// <summary>
        /// Read fresh from the user info provider on each get; UpdateLabelText raises its change so
        /// bindings pick up a newly available display name.
        /// </summary>
        public string UserDisplayLabel => ServiceLocator.Current.GetInstance<IUserInfoProvider>().Settings?.UserDisplayName;

		/// <summary>
		/// Read fresh from the auth provider on each get, and null when no provider is registered.
		/// </summary>
		public string UserNameLabel => ServiceLocator.Current.GetInstance<IAuthProvider>()?.UserName;

		/// <summary>
		/// Rebuilt on every read. Bottom bar items come first, then the first local
		/// MediaLibraryNavVM, then the other local items, then the modal context entry. For
		/// example, with bottom items [A, B], a media tab configuration of (true, A) and a local
		/// media item M, the result is [A, M, B, ModalContext]; with (true, C), where C is absent,
		/// it is [A, B, M, ModalContext]; with (false, A) it is [A, B, ModalContext].
		/// </summary>
		public List<INavVM> AllNavItems
		{
			get
			{
				var retVal = new List<INavVM>();

				if (InitializationComplete)
				{
					if (VmBottomBar?.AllItems.Count > 0)
					{
						retVal.AddRange(VmBottomBar.AllItems);
					}

					// Only the first media library item is placed here; the filter at the end of
					// the list skips all MediaLibraryNavVM items, so any further ones are left
					// out.
					var medialibraryNavItem = _navItems.Where(x => x is MediaLibraryNavVM).FirstOrDefault();
					// Item1 enables the media tab and Item2 names the bottom bar item it must
					// follow, so the insert index is one past that item.
					if (medialibraryNavItem != null && (VmBottomBar?.MediaTabConfiguration.Item1 == true) && retVal.Contains(VmBottomBar.MediaTabConfiguration.Item2))
					{
						retVal.Insert(retVal.IndexOf(VmBottomBar.MediaTabConfiguration.Item2) + 1, medialibraryNavItem);
					} 
					else if (medialibraryNavItem != null && VmBottomBar?.MediaTabConfiguration.Item1 != false)
					{
						// Reached when the configuration is enabled but its anchor item is
						// missing, or when there is no bottom bar yet, because a null Item1
						// compared with false counts as not equal.
						retVal.Add(medialibraryNavItem);
					}
					retVal.AddRange(_navItems.Where(x => !(x is MediaLibraryNavVM)));
					// Added after everything else so the modal context always sits at the end of
					// the left navigation.
					retVal.Add(ModalContextNavVm);
				}

				return retVal;
            }
        }

		/// <summary>
		/// Rebuilt on every read and empty until initialization is complete or while the bottom bar
		/// has no bottom items.
		/// </summary>
		public List<INavVM> BottomNavItems
		{
			get
			{
				var retVal = new List<INavVM>();

				if (InitializationComplete)
				{
					if (VmBottomBar?.BottomNavItems.Count > 0)
					{
						retVal.AddRange(VmBottomBar.BottomNavItems);
					}
				}
				return retVal;
			}
		}

        public bool rootIsFindPresentationVisible
        {
            get
            {
                return _isFindPresentationVisible;
            }

            set
            {
                this.RaiseAndSetIfChangedTS(ref _isFindPresentationVisible, value);
            }
        }

        public bool IsFindPresentationMode
        {
            get
            {
                return _isFindPresentationMode;
            }

            set
            {
                this.RaiseAndSetIfChangedTS(ref _isFindPresentationMode, value);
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
                this.RaiseAndSetIfChangedTS(ref _isPresentModeFindPresentationMode, value);
            }
        }

        public bool IsMainNavigationPaneVisible
        {
            get { return _isMainNavigationPaneVisible; }

            set { this.RaiseAndSetIfChangedTS(ref _isMainNavigationPaneVisible, value); }
        }

        public bool IsMainNavigationPaneOpen
        {
            get { return _isMainNavigationPaneOpen; }

            set
            {
                // Writes are dropped while the pane is hidden, so ShowMainNavigationPane makes the
                // pane visible before it restores the open state, and sets the open state before
                // it hides the pane.
                if (IsMainNavigationPaneVisible) // the pane cannot be opened if not visible
                    this.RaiseAndSetIfChangedTS(ref _isMainNavigationPaneOpen, value);
            }
        }

        public IClmPlayerContainerPageVM CurrentClmPlayerContainerPageVM
        {
            get { return _currentClmPlayerContainerPageVM; }
            set { this.RaiseAndSetIfChangedTS(ref _currentClmPlayerContainerPageVM, value); }
        }

		/// <summary>
		/// Keeps no state of its own and forwards to the filters view model, which is resolved on
		/// each get and set; it raises no change notification itself.
		/// </summary>
		public bool IsFiltersPanelVisible
		{
			get
			{
				var filtersVM = ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>();
				return filtersVM.IsFiltersPanelVisible;
			}

			set
			{ 
				var filtersVM = ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>();
				filtersVM.IsFiltersPanelVisible = value;	
			}
		}

        // to prevent all popups across the Main Window for screen sharing mode
        public bool AreMainWindowPopupsDisabled
        {
            get { return _areMainWindowPopupsDisabled; }

            set { this.RaiseAndSetIfChangedTS(ref _areMainWindowPopupsDisabled, value); }
        }

        /// <summary>
        /// Looks up the first open MediaLibraryWindow on demand; if none exists yet it returns null
        /// and tries again on the next read.
        /// </summary>
        public WindowBase ParentWindow
        {
            get
            {
                if (_parentWindow is null)
                {
                    var windowProvider = ServiceLocator.Current.GetInstance<ICrmWindowProvider>();
					var mediaLibraryWindow = windowProvider.GetWindowsOfType(typeof(MediaLibraryWindow)).FirstOrDefault();
                    if (mediaLibraryWindow is not null)
                    {
                        _parentWindow = mediaLibraryWindow;
                    }
                }
                return _parentWindow;
            }
        }
		#endregion

		private readonly INavigationServiceBase _navigationService;
		private readonly IEventAggregator _eventAggregator;
		public MediaLibraryRootVM(ISyncManager syncManager, IMessageService messageService, ILocalizationService localizationService, IMediaLibraryViewModel mediaLibraryVM, ICrmWindowProvider windowProvider, INavigationServiceBase navigationService, IEventAggregator eventAggregator, IFileSystemService fileSystemService)
        {
            _syncManager = syncManager;
			_messageService = messageService;
			_localizationService = localizationService;
			_mediaLibraryVM = mediaLibraryVM;
			_windowProvider = windowProvider;
			_navigationService = navigationService;
			_eventAggregator = eventAggregator;
			_fileSystemService = fileSystemService;
			// Resolved through the service locator instead of the constructor parameters, and used
			// by the call mode subscription and the EndCallMode flow.
			_callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();

			// notify if either value is changed
			_isShowingModalOrPrompt = Observable.CombineLatest(
					this.WhenAnyValue(vm => vm.IsShowingModal),
					this.WhenAnyValue(vm => vm.IsShowingPrompt))
				.ObserveOn(RxApp.MainThreadScheduler)
				.Select(list => list.Any(b => b))
                .ToProperty(this, x => x.IsShowingModalOrPrompt);

			// force the product search wrappers to track this value
			this.WhenAnyValue(x => x.IsFindPresentationMode).BindTo(mediaLibraryVM, x => x.IsFindPresentationMode);
			// Together with the binding above, pushes both find-presentation mode flags one way
			// onto the media library view model, so it always mirrors this view model's values.
			this.WhenAnyValue(x => x.IsPresentModeFindPresentationMode).BindTo(mediaLibraryVM, x => x.IsPresentModeFindPresentationMode);

			// WhenAnyValue also emits the current value on subscription, so labels are filled once
			// during construction and then again whenever the message catalog's update count
			// changes; marshalled to the main thread because the labels are bound.
			this.AddRxDisposable(
				_messageService.WhenAnyValue(x => x.MessageUpdateCount)
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						UpdateLabelText();
					}));

			// Labels depend on user settings, so they are refreshed again when settings become
			// available after login.
			this.AddRxDisposable(
				ServiceLocator.Current.GetInstance<IUserInfoProvider>()
					.WhenAnyValue(x => x.AreSettingsAvailable)
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						UpdateLabelText();
					}));

			// Re-evaluates which tabs are enabled whenever call mode turns on or off or the parent
			// call changes; the initial emission applies the state once at construction.
			this.AddRxDisposable(
				_callReportService
					.WhenAnyValue(x => x.IsCallModeEnabled, x => x.ParentCall)
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
					{
						UpdateCallModeExclusivePages();
					}));

			// Player and presentation events come through the event aggregator; CleanUp removes
			// the player and presentation handlers subscribed here.
			_eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Subscribe(OnClmPlayerPresentStateChanged);
			_eventAggregator.GetEvent<UpdateCustomPresentationInMediaLibraryEvent>().Subscribe(UpdateOpenPresentation);
			_eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Subscribe(OnClmPlayerOpened);
			_eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Subscribe(OnClmPlayerClosed);
			_eventAggregator.GetEvent<ConsentCaptureNavigationChangedEvent>().Subscribe(ConsentCaptureNavigationChanged);
			// Sets the initial title, which is the app title unless a single-window player is
			// already in static present state.
			UpdateWindowTitle();
		}

		private void ConsentCaptureNavigationChanged(string pageTitle)
		{
			// Lets the consent capture flow name the current modal page in the modal context
			// entry.
			ModalContextNavVm.Title = pageTitle;
		}

		public void OnWindowActivated(bool isActive)
        {
            // Does nothing when no player container page is open, since every access is
            // null-conditional.
            var clmPlayer = CurrentClmPlayerContainerPageVM?.ClmPlayerVM;

            if (isActive)
                clmPlayer?.ResumeViewingSlide();
            else
                clmPlayer?.PauseViewingSlide();
        }

        #region these 4 need to be hooked up to enable screen share mode
        private void OnClmPlayerOpened(ClmPlayerWindowInfo info)
        {
            // In the single-window layout the open container page is read from the player service
            // and not from the event payload.
            if (IClmWindowingLayout.IsSingleWindow)
            {
                var clmPlayerContainerPageVM = ClmPlayerService?.SingleWindowCurrentlyOpenClmPlayerInfo?.ClmPlayerContainerPageVM;
                if (clmPlayerContainerPageVM != null)
                    OnClmPlayerContainerPageOpen(true, clmPlayerContainerPageVM);
            }
        }

        private void OnClmPlayerClosed(ClmPlayerCloseAndSaveParams closeAndSaveParams)
        {
            // Closes made while in any find-presentation mode are ignored, so the pane and current
            // container page keep their state.
            if (IClmWindowingLayout.IsSingleWindow && !closeAndSaveParams.IsAnyFindPresentationMode)
            {
                // The pane is restored only when the single-window player still shows the
                // presentation being closed.
                if (IsSingleWindowClmPlayerMatchingPresentation(closeAndSaveParams.PresId))
                    ShowMainNavigationPane(true);
                var clmPlayer = CurrentClmPlayerContainerPageVM?.ClmPlayerVM;

                // Clears the current container page only when it belongs to the closed
                // presentation, so closing another presentation leaves it untouched.
                if (clmPlayer != null && string.Equals(clmPlayer.Pres.Id, closeAndSaveParams.PresId))
                    OnClmPlayerContainerPageOpen(false);
            }
        }

        private void OnClmPlayerContainerPageOpen(bool isOpen, IClmPlayerContainerPageVM clmPlayerContainerPageVM = null)
        {
            // Clears the current page when closing, or when opening without a page to set.
            CurrentClmPlayerContainerPageVM = isOpen && clmPlayerContainerPageVM != null ? clmPlayerContainerPageVM : null;
        }

        private void OnClmPlayerPresentStateChanged(ClmPlayerWindowInfo presentState)
        {
            // Only events for the presentation shown by the single-window player matter here.
            if (IClmWindowingLayout.IsSingleWindow &&
                IsSingleWindowClmPlayerMatchingPresentation(presentState.PresentationId))
            {
                // Entering any present mode hides the navigation pane, and returning to
                // NOT_PRESENT_MODE shows it again.
                ShowMainNavigationPane(presentState.PresentMode == CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE);
                UpdateWindowTitle();
            }
        }

        /// <summary>
        /// In media mode, the title of the window is the title of the open presentation.
        /// Otherwise, it is only the app name.
        /// </summary>
		private void UpdateWindowTitle()
        {
            if (IClmWindowingLayout.IsSingleWindow)
            {
                // Only a player in static present state supplies the title; every other case falls
                // through to the app title.
                var clmPlayer = ClmPlayerService?.SingleWindowCurrentlyOpenClmPlayerInfo?.ClmPlayer;

                if (clmPlayer?.PresentMode == ClmPresentState.Static)
                {
                    WindowTitle = clmPlayer.Title;
                    return;
                }
            }

            WindowTitle = AppTitle;
        }

        /// <summary>
        /// Example: with the pane open set to false, hiding stores false, forces open to true while
        /// still visible and then hides; showing again makes it visible first and then restores
        /// open to false.
        /// </summary>
        private void ShowMainNavigationPane(bool isShow)
        {
            // Avoids overwriting the remembered open state when the requested visibility already
            // holds.
            if (isShow == IsMainNavigationPaneVisible) // no change
                return;

            if (isShow)
            {
                IsMainNavigationPaneVisible = true;
                IsMainNavigationPaneOpen = _lastNavigationPanelOpenState;
            }
            else
            {
                _lastNavigationPanelOpenState = IsMainNavigationPaneOpen;
                IsMainNavigationPaneOpen = true;
                IsMainNavigationPaneVisible = false;
            }
        }
        #endregion

        public void NavigateToMediaLibrary(bool bringWindowToFront = false)
        {
            if (bringWindowToFront)
                ServiceLocator.Current.GetInstance<IWindowService>().BringToFront(AppWindowType.MediaLibrary);

            // A null argument binds to the presentation-selection overload because a bool can't be
            // null, so this navigates with no preselected presentation.
            NavigateToMediaLibrary(null);
        }

        public void NavigateToMediaLibrary(IMediaLibraryClmPresentationViewModel presSelect)
        {
            // The selection travels as the navigation parameter, which Frame_Navigated also sees
            // when the frame raises Navigated.
            _navigationService.Navigate(typeof(MediaLibraryPlaceholderPage), presSelect);
        }

        public void ShowSpinnerProgress()
        {
            IsSpinning = true;
        }

        public void HideSpinnerProgress()
        {
            IsSpinning = false;
        }

        /// <summary>
        /// Returns the modal's own result after cleanup; callers such as SelectAccountAndRecType
        /// compare it with ExecResult.Positive.
        /// </summary>
        public async Task<ExecResult> ShowModal(IModalVM modalVM)
        {
            ModalVM = modalVM;
            // The two MS modal types are shown without setting IsShowingModal, so they don't raise
            // the full-window overlay flag, though ModalVM is still set.
            IsShowingModal = IsNotMSModal(modalVM);
            // Completes only when the modal finishes, so the flow that called ShowModal pauses
            // until the user responds.
            var retVal = await modalVM.StartModal();

            await CloseModal(retVal);

            return retVal;
        }

        private bool IsNotMSModal(IModalVM modalVM)
        {
            return !(modalVM is MSResponseModalVM || modalVM is MSSignInModalVM);
        }

        /// <summary>
        /// Finishes and clears the current modal only when one is set, so a second call for the
        /// same modal just moves focus.
        /// </summary>
        public async Task CloseModal(ExecResult execResult)
        {
            if (ModalVM != null)
            {
                await ModalVM.FinishModal(execResult);
                IsShowingModal = false;
                ModalVM = null;
            }
            // Focus is returned to the frame's root content in every case, including when no modal
            // was open.
            _navigationService.Frame.XamlRoot.Content.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
        }

        public void CleanUp()
        {
            _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Unsubscribe(OnClmPlayerPresentStateChanged);
            _eventAggregator.GetEvent<UpdateCustomPresentationInMediaLibraryEvent>().Unsubscribe(UpdateOpenPresentation);
            _eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Unsubscribe(OnClmPlayerClosed);
            _eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Unsubscribe(OnClmPlayerOpened);
        }

        private void UpdateLabelText()
		{
			// With no user logged in the labels are left unchanged and no local navigation item is
			// built.
			if (ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().UserIdentifier.IsNothing(true))  //Do not access DB if we don't have a user logged in
				return;

			// Each message lookup carries a fallback text that is used when the catalog has no
			// entry.
			FetchingPresentationsLabel = _messageService.GetMessageText("FETCHING_MEDIA_PRESENTATIONS", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, _localizationService.GetLocalizedText(LocalizedMessageType.GENERICLOADINGLBL)); 
			FileLabel = _localizationService.GetLocalizedText(LocalizedMessageType.PREVIEW_BUTTON_FILE);
            SyncLabel = _messageService.GetMessageText("SYNC", MessageCatalogConstants.MSG_CAT_CLM, "Sync");
			LogOutLabel = _localizationService.GetLocalizedText(LocalizedMessageType.LOGOUT);
            UpdateNowLabel = _localizationService.GetLocalizedText(LocalizedMessageType.DLG_UPDTNOW);
			MediaLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_IPAD_MEDIA, MessageCatalogConstants.MSG_CAT_IPAD, "Media");
			SettingsLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SETTINGS, MessageCatalogConstants.MSG_CAT_CLM, "Settings");
            ViewsLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_VIEWS, MessageCatalogConstants.MSG_CAT_CLM, "Views");
			this.RaisePropertyChanged(nameof(UserDisplayLabel));
			this.RaisePropertyChanged(nameof(UserNameLabel));
			// Runs after MediaLabel is updated because the media library item is matched and named
			// by that label.
			InitLocalNavBarItems();
		}

		private void InitLocalNavBarItems()
		{

			// Example: if MediaLabel changed from X to Y, the item titled X is found and removed,
			// no item matches Y, and a new item titled Y is added if permissions allow.
			var medialibraryNavItem = _navItems.FirstOrDefault(x => x is MediaLibraryNavVM && x.Title != MediaLabel);
			if (medialibraryNavItem != null)
			{
				_navItems.Remove(medialibraryNavItem);
			}

			if (!_navItems.Any(x => x.Title == MediaLabel))
			{
				// Without read permissions on the vault fields, no media library item is added, so
				// AllNavItems has no media entry.
				if (MediaLibraryViewModel?.HasReadPermissionsOnVaultFields() ?? false)
				{
					_navItems.Add(new MediaLibraryNavVM() { NavType = MediaLibraryNavType.MediaLibrary, Title = MediaLabel, SvgImageOff = ResourceLookup.GetNavBarIconSource("Media", false), SvgImageOn = ResourceLookup.GetNavBarIconSource("Media", true)});	
				}

			}
		}

		public void InitBottomNavBarItems()
		{	
			// Hooks frame navigation so each page change updates item visibility and the modal
			// context entry.
			_navigationService.Frame.Navigated += Frame_Navigated;
			DispatcherHelper.ForceBeginInvokeOnUi(delegate ()
				{
					// Guards creation so the bottom bar is built and initialized only once, even
					// if this queued callback runs more than once.
					if (_vmBottomBar == null)
					{
						_vmBottomBar = ServiceLocator.Current.GetInstance<IBottomAppBarNavSupport>();
						_vmBottomBar.Init();
					}
				}, Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal);
		}

        private void UpdateOpenPresentation(IMediaLibraryClmPresentationViewModel updatedPresVM)
        {
            // Updates the modal context only while it is selected and the single-window player
            // shows the updated presentation.
            if (IClmWindowingLayout.IsSingleWindow && IsSingleWindowClmPlayerMatchingPresentation(updatedPresVM.PresId) && ModalContextNavVm.IsSelected)
            {
                ModalContextNavVm.Title = updatedPresVM.Name;
                // The thumbnail file path is turned into a URI so the entry can show the
                // presentation's image.
                ModalContextNavVm.BitmapUri = _fileSystemService.UriFromPath(updatedPresVM.ThumbnailPath);
            }
        }

        private bool IsSingleWindowClmPlayerMatchingPresentation(string presId)
        {
            // Returns false in the multi-window layout or when no single-window player is open.
            if (IClmWindowingLayout.IsSingleWindow)
            {
                var clmPlayer = ClmPlayerService?.SingleWindowCurrentlyOpenClmPlayerInfo?.ClmPlayer;

                if (clmPlayer != null)
                {
                    return string.Equals(clmPlayer.Pres.Id, presId);
                }
            }
            return false;
        }

        /// <summary>
        /// Every time that a new navigation occurs in the center content of the media library window, this method will update the left nav bars.
        /// If the page we are navigating to is a full screen modal page, the left nav bars get hidden and the modal context is set to be visible.
        /// On the flip side if we are entering a page that is not a full screen modal, the content of the nav bars are reset to their default state and the modal context is hidden.
        /// </summary>
		private void Frame_Navigated(object sender, Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
			var iNavigationTitle = e.Parameter as INavigationTitle;
			var selectedPres = e.Parameter as SObject;
			var modalPage = e.Content as IModalPage;

			// A page counts as modal when it reports modal mode for its parameter, or when the
			// parameter's view model is in Edit, Create or ViewModal state; each && pair binds
			// before the ||, so each condition is checked on its own.
			IsNavigatedToModalPage = modalPage != null && modalPage.IsModalMode(e.Parameter) ||
									 iNavigationTitle != null && iNavigationTitle.VMState == eObjectState.Edit ||
									 iNavigationTitle != null && iNavigationTitle.VMState == eObjectState.Create ||
									 iNavigationTitle != null && iNavigationTitle.VMState == eObjectState.ViewModal;

			// The title comes from the navigation title first, then the parameter's SObject name,
			// then the page's own title; non-modal pages get an empty string.
			string title = IsNavigatedToModalPage ? iNavigationTitle?.GetNavTitle() ?? selectedPres?.Name ?? modalPage?.GetTitle(e.Parameter) : string.Empty;

            // No thumbnail is passed for frame navigations, so the modal context shows only its
            // title.
            UpdateModalPageSelection(title, null);
        }

        private void UpdateModalPageSelection(string title, Uri bitmapUri)
        {
            _navItems.ForEach(nitem => {
				// On a modal page every regular item is hidden, so only the modal context entry
				// remains in view.
				nitem.IsVisible = !IsNavigatedToModalPage;
			});

			VmBottomBar?.AllItems?.ForEach(nitem => {
				nitem.IsVisible = !IsNavigatedToModalPage;
			});

            VmBottomBar?.BottomNavItems?.ForEach(bottomNavItem => {
				// An upgrade item stays hidden even on regular pages unless the top bar reports
				// that an update can be run now; a null top bar view model also hides it.
				bottomNavItem.IsVisible = !IsNavigatedToModalPage && (!bottomNavItem.UpgradeAvailableItemFlag || MediaLibraryTopBarViewModel is { CanUpdateNow: true });
			});

            if (!IsNavigatedToModalPage)
            {
                // Tabs are refreshed only when returning to a regular page.
                VmBottomBar?.RefreshTabsAsync();
            }

            ModalContextNavVm.Title = IsNavigatedToModalPage ? title : string.Empty;
            ModalContextNavVm.BitmapUri = IsNavigatedToModalPage ? bitmapUri : null;
            ModalContextNavVm.IsVisible = IsNavigatedToModalPage;
            ModalContextNavVm.IsSelected = IsNavigatedToModalPage;
			// Bumped on every call so observers of the counter see a change even when the other
			// values are the same.
			ModalContextNavVm.RefreshSelectCount++;
        }

        private void UpdateCallModeExclusivePages()
        {
            // A null call report service counts as call mode off and as no account call.
            var isCallModeEnabled = _callReportService?.IsCallModeEnabled == true;
            var isAccountCall = _callReportService?.ParentCall != null;
      
            _navItems.ForEach(navItem =>
            {
                // The local media library item stays enabled during call mode, along with any item
                // whose page type is Media.
                var isMediaLibrary = navItem is MediaLibraryNavVM { NavType: MediaLibraryNavType.MediaLibrary };
				var isEnabled = navItem.PageType == NavigationTab.Media;
				// Example: with call mode on, a tab of page type Media stays enabled with no
				// tooltip, while any other tab is disabled and gets a tooltip naming it.
				isEnabled = isMediaLibrary || isEnabled || !isCallModeEnabled;
                navItem.IsEnabled = isEnabled;
                if (isEnabled)
                    navItem.ToolTip = string.Empty;
                else
                {
                    // The tooltip wording depends on whether a parent call exists, meaning an
                    // account call, or only a media session is active.
                    var callErrorMsg = isAccountCall ? _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_TAB_IS_UNAVAILABLE_IN_CALL, MessageCatalogConstants.MSG_CAT_CORE2, "{tab_name} is unavailable while a call is initiated") :
                                                       _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_TAB_IS_UNAVAILABLE_IN_MEDIA_SESSION, MessageCatalogConstants.MSG_CAT_CORE2, "{tab_name} is unavailable while a media session is initiated");
                    // The tab_name token in the message is replaced with the item's title.
                    navItem.ToolTip = SeltaVo.Settings.MessageManager.ReplaceVaultTokensInMessage(callErrorMsg, new Dictionary<string, string> { { "tab_name", navItem.Title } });
                }
            });

			VmBottomBar?.AllItems?.ForEach(navItem =>
			{
				// Bottom bar items follow the same rule as the local items but have no media
				// library exception, so only Media page types stay enabled during call mode.
				var isEnabled = navItem.PageType == NavigationTab.Media;
				isEnabled = isEnabled || !isCallModeEnabled;
				navItem.IsEnabled = isEnabled;
				if (isEnabled)
					navItem.ToolTip = string.Empty;
				else
				{
					var callErrorMsg = isAccountCall ? _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_TAB_IS_UNAVAILABLE_IN_CALL, MessageCatalogConstants.MSG_CAT_CORE2, "{tab_name} is unavailable while a call is initiated") :
													   _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_TAB_IS_UNAVAILABLE_IN_MEDIA_SESSION, MessageCatalogConstants.MSG_CAT_CORE2, "{tab_name} is unavailable while a media session is initiated");

					navItem.ToolTip = SeltaVo.Settings.MessageManager.ReplaceVaultTokensInMessage(callErrorMsg, new Dictionary<string, string> { { "tab_name", navItem.Title } });
				}
			});

			VmBottomBar?.BottomNavItems?.ForEach(navItem =>
			{
				// Same rule again for the bottom-only items, which are held in a separate list
				// from AllItems.
				var isEnabled = navItem.PageType == NavigationTab.Media;
				isEnabled = isEnabled || !isCallModeEnabled;
				navItem.IsEnabled = isEnabled;
				if (isEnabled)
					navItem.ToolTip = string.Empty;
				else 
				{
					var callErrorMsg = isAccountCall ? _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_TAB_IS_UNAVAILABLE_IN_CALL, MessageCatalogConstants.MSG_CAT_CORE2, "{tab_name} is unavailable while a call is initiated") :
													   _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_TAB_IS_UNAVAILABLE_IN_MEDIA_SESSION, MessageCatalogConstants.MSG_CAT_CORE2, "{tab_name} is unavailable while a media session is initiated");
					navItem.ToolTip = SeltaVo.Settings.MessageManager.ReplaceVaultTokensInMessage(callErrorMsg, new Dictionary<string, string> { { "tab_name", navItem.Title } });
				}
			});
            // Signals the modal context entry so the view re-reads the navigation state after
            // enablement changes.
            ModalContextNavVm.RefreshSelectCount++;
        }

        #region Media Library view model methods
        public void OpenPresentationInNormalMode(string presId, string keyMessageId)
        {
            // Both open calls do nothing when there is no media library view model.
            MediaLibraryViewModel?.OpenPresentationInNormalMode(presId, keyMessageId);
        }

        public void OpenPresentationInPresentMode(string presId, string keyMessageId)
        {
            MediaLibraryViewModel?.OpenPresentationInPresentMode(presId, keyMessageId);
        }
        #endregion

        public bool CloseFullScreenPopups()
        {
            // Returns false when there is no media library view model; otherwise it reports what
            // that view model's CloseFullScreenPopups returns.
            return MediaLibraryViewModel is not null && MediaLibraryViewModel.CloseFullScreenPopups();
        }

        /// <summary>
        /// Checks if a multi-channel capture is active, and if so, prompts account selection, does some stuff, then
        /// marks call mode as inactive.
        /// </summary>
        public async Task EndCallMode()
        {
            // Nothing to end when call mode is already off.
            if (!_callReportService.IsCallModeEnabled)
                return;

            // If an account selector modal is already open, it is brought forward and call mode
            // stays on, because only one modal can be open at a time.
            if (CheckIfShowingAccountSelector(true))
                return;

            // ensure that all slide/keymessage/document relations are registered first
            await ClmPlayerService.RecordSlidesViewed();

            // The first branch runs for a call without a parent that is not saved for later, and
            // only when the preview-mode account selection setting is on.
            if (_callReportService.ParentCall == null
                && !_callReportService.IsSave4LaterCallActive
                && ServiceLocator.Current.GetInstance<ISettingsService>().GetBooleanWithDefault("clm_select_account_preview_mode__v", false, "tortenex_settings__v"))
            {
                // The done-selection modal asks whether to cancel, select an account or save for
                // later.
                var doneSelectionVM = new VMDoneSelectionModal();
                await ShowModal(doneSelectionVM);
                // Cancel leaves call mode on and ends nothing.
                if (doneSelectionVM.SelectedResponse == SelectedResponse.Cancel)
                {
                    return;
                }
                if (doneSelectionVM.SelectedResponse == SelectedResponse.SelectAccount)
                {
                    // If account or record type selection is abandoned, call mode stays on.
                    if (!await SelectAccountAndRecType())
                        return;
                }
                // if the response is SaveForLater then we do not need any more information from the rep.
                else if (doneSelectionVM.SelectedResponse == SelectedResponse.SaveForLater)
                {
                    // Starts save for later and re-enters EndCallMode; after it returns, this call
                    // also goes on to end call mode below.
                    OnSaveForLater();
                }
            }
            else if (_callReportService.ParentCall != null
                && _callReportService.ParentCall.zvod_unique_group_activities__v
                && _callReportService.ChildCalls.Count > 0
                && _callReportService.ChildCalls.All(x => !x.IsClmSelectedCall))
            {
                // The second branch runs for a group-activity parent call whose child calls have
                // none selected yet, and asks which attendees were present; abandoning it keeps
                // call mode on.
                if (!await SelectAttendees())
                    return;
            }

            // Reached after a completed selection or when neither branch applies, for example for
            // a parent call that already has a selected child call.
            _callReportService.EndCallMode();
        }

        /// <summary>
        /// Returns true only after both selections succeed and the call report has been created;
        /// any cancelled modal returns false and creates nothing.
        /// </summary>
        private async Task<bool> SelectAccountAndRecType()
        {
            var selectorVm = new AccountSelectorModalVM(MediaLibraryViewModel);

            // Each call key message is reduced to its document field when the document model is
            // on, otherwise to its key message field, so the selector receives the ids that match
            // the active model.
            var keyMessageStrings = _callReportService.CallKeyMessages
                .Select(x => ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() ? x.Item1.slide_document__v : x.Item1.key_message__v)
                .ToList();
            var logicalKeyMessages = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetKeyMessages(keyMessageStrings);
            await selectorVm.Init(logicalKeyMessages);
            if (await ShowModal(selectorVm) != ExecResult.Positive)
                return false;

            var selectedAcct = selectorVm.AccountVM.SelectedAccount.Account;
            // The selected account's id is the first call report parameter; the child account
            // check below gets the same dictionary.
            var param = new Dictionary<string, object> { { "account__v", selectedAcct.Id } };
            // The default call type depends on the account's object type and is used unless the
            // record type selector picks another.
            var defaultCallType = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDefaultCallObjectTypeId(selectedAcct.ObjectTypeId);
            var selectedCallRecId = defaultCallType;

            // The record type picker appears only when this setting is on; cancelling it abandons
            // the whole selection.
            if (TortenexSettings.GetBooleanWithDefault("select_clm_call_record_type__v", false, "multichannel_settings__v"))
            {
                var objTypeVM = ServiceLocator.Current.GetInstance<IClmObjectTypeSelectorVm>();
                objTypeVM.InitVm(selectedAcct.Id, selectedAcct.ObjectTypeId, defaultCallType);
                if (await ShowModal(objTypeVM) == ExecResult.Positive)
                {
                    selectedCallRecId = objTypeVM.SelectedObjectType.id;
                }
                else
                {
                    return false;
                }
            }

            // The child account check runs before the call report is created so it can affect the
            // parameters passed on.
            await _callReportService.CheckChildAccountAndUpdateParams(selectedAcct.Id, param, this);
            await ServiceLocator.Current.GetInstance<IHpcrService>().CreateCallReportAndLaunchMedia(selectedCallRecId, param);

            return true;
        }

        /// <summary>
        /// Lets the user choose which child call accounts attended. Example: child calls for
        /// accounts a1, a2 and a3 with a1 and a3 chosen flags those two calls as selected and
        /// leaves a2 as it was.
        /// </summary>
        private async Task<bool> SelectAttendees()
        {
            var selectorVm = new AccountSelectorModalVM(MediaLibraryViewModel);
            var keyMessageStrings = _callReportService.CallKeyMessages
                .Select(x => ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() ? x.Item1.slide_document__v : x.Item1.key_message__v)
                .ToList();
            var logicalKeyMessages = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetKeyMessages(keyMessageStrings);
            // Empty account ids are dropped, and the set removes duplicates before the selector is
            // filtered to these accounts.
            var childAccountIds = _callReportService.ChildCalls.Select(x => x.account__v).Where(x => x.IsSomething(true)).ToHashSet();

            selectorVm.AccountVM.FilterAccounts(childAccountIds);
            selectorVm.AccountVM.IsMultiSelect = true;
            selectorVm.AccountVM.AccountLabelSelection = AccountLabelSelection.Account;

            await selectorVm.Init(logicalKeyMessages);
            // The modal is shown through the IMediaLibraryRootVMCommon instance resolved from the
            // service locator, not directly through this instance.
            if (await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(selectorVm) == ExecResult.Positive)
            {
                var selectedAccountIds = selectorVm.AccountVM.SelectedAccounts.Select(x => x.Id).ToHashSet();

                foreach (var childCall in _callReportService.ChildCalls)
                {
                    // Only child calls whose account was chosen are flagged; others keep their
                    // current flag.
                    if (selectedAccountIds.Contains(childCall.account__v))
                        childCall.IsClmSelectedCall = true;
                }

                return true;
            }
            return false;
        }

        private void OnSaveForLater()
        {
            // Starts save for later with an empty argument, then ends call mode through
            // EndCallMode.
            _callReportService.StartSaveForLater("");
            EndCallMode();
        }

        /// <summary>
        /// Checks if the currently open modal is "Possible Duplicates" or "Manual Account Entry".
        /// If it is, brings it to the front and returns true. False otherwise.
        /// </summary>
		public bool CheckIfShowingAccountSelector(bool doSwitch)
        {
            // Possible Duplicates or Manual Account Entry as the target modal - cannot have two modals open, so give up
            if (IsAccountSelectorRelatedModal(ModalVM))
            {
                // With doSwitch set, the media library window is brought forward so the open
                // selector is visible to the user.
                if (doSwitch)
                {
                    // The navigation is queued on the parent window's UI dispatcher so this method
                    // can be called from any thread.
                    ParentWindow.ForceOnUILow(() =>
                    {
						NavigateToMediaLibrary(true);
                    });
                }
                // Returns true whether or not it switched, so callers stop their own modal flow.
                return true;
            }

            // Check if we are showing a modal inside the CLM player and if so, give up with the dialog that is:
            // Possible Duplicates, Manual Account Selection, Save For Later
            if (ClmPlayerService.CheckIfShowingAccountSelector(doSwitch))
            {
                // The player service runs the same check for modals inside the player and may
                // bring them forward as well.
                return true;
            }

            return false;
        }

        //identifies if a modal is related with the Account Selector group of modal
        public bool IsAccountSelectorRelatedModal(IModalVM modalVM)
        {
            // The done-selection modal, account selector modals and the call object type selector
            // all count as one group, so only one of them can be open at a time.
            return modalVM is VMDoneSelectionModal || modalVM is IAccountSelectorModalVM ||
                       modalVM is IClmObjectTypeSelectorVm;
        }
    }
}
