/*
 * Hosts one main player view model, an optional side find-presentation panel driven by a media
 * library view model, and child players opened from that panel or from a present-mode find
 * overlay. The constructor stores the main player and library, resets the grayed-out overlay and
 * wires reactive subscriptions and player events in UpdateSubscriptions. Popup flags from the main
 * and child players feed a grayed-out overlay, and a blurred overlay is used in present mode. Any
 * open overlay pauses slide viewing on the main player. Navigation and present-mode-end events
 * from the main player close these layers, and OnCloseClmPlayer restores the library settings and
 * drops the subscriptions.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using Prism.Events;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Infrastructure;
using Microsoft.UI.Xaml;
using ClmPlayer.Interfaces;
using ClmPlayer.Utils;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// Every bindable property here raises change notification through RaiseAndSetIfChangedTS, and
    /// subscription lifetimes go through AddRxDisposable and CleanupRxDisposables from
    /// ViewModelBase.
    /// </summary>
    public class ClmPlayerContainerPageVM : ViewModelBase, IClmPlayerContainerPageVM
    {
        #region Constructor

        /// <summary>
        /// Resolved from the service locator in the constructor and used only for
        /// PresentModeFindPresentationCloseEvent.
        /// </summary>
        readonly IEventAggregator _eventAggregator;
        private IVMClmPlayer _vmClmPlayer;
        /// <summary>
        /// The player whose full-screen popup the grayed-out overlay currently mirrors; reset to
        /// the main player whenever that overlay closes.
        /// </summary>
        private IVMClmPlayer _fullScreenPopupVM;
        private IVMClmPlayer _vmFindPresentationClmPlayer;
        private IVMClmPlayer _vmPresentModeFindPresentationClmPlayer;
        private IMediaLibraryRootVM _vmFindPresentationMediaLibraryRoot;
        private bool _isFindPresentationVisible;
        private bool _isFindPresentationClmPlayerVisible;
        private double _findPresentationPaneMinimumWidth;
        /// <summary>
        /// The library's view mode saved on entering find mode and written back on leaving it; both
        /// InitMediaLibraryView and InitPresentModeMediaLibraryView share it.
        /// </summary>
        private DataViewMode _mediaLibraryViewMode;
        /// <summary>
        /// The filters panel visibility saved on entering find mode and written back on leaving it.
        /// </summary>
        private bool _mediaLibraryIsFiltersVisible;
        private bool _isFullScreenBlurredOutPopupOpen;
        private bool _isFullScreenGrayedOutPopupOpen;
        private bool _isAnyFullScreenPopupOpen;
        private bool _isPresentModeFindPresentationOpen;
        private bool _isPresentModeFindPresentationClmPlayerVisible;
        /// <summary>
        /// The library's IsFindPresentationMode value from before the present-mode overlay opened,
        /// restored when the overlay closes.
        /// </summary>
        private bool _lastFindPresentationMode;
        private ImageSource _fullScreenBlurredOutPopupBackground;
        /// <summary>
        /// Per-child subscriptions to IsFullScreenPopupOpen, held apart from the Rx list so that
        /// each can be disposed and replaced on its own when its child player changes.
        /// </summary>
        private IDisposable? _onFindPresentationClmPlayer_FullScreenPopupOpenDisposable;
        private IDisposable? _onPresentModeFindPresentationClmPlayer_FullScreenPopupOpenDisposable;

        /// <summary>
        /// The two view models are assigned before UpdateSubscriptions runs because its property
        /// paths dereference ClmPlayerVM and FindPresentationMediaLibraryRootVM.
        /// </summary>
        public ClmPlayerContainerPageVM(IVMClmPlayer vmClmPlayer, IMediaLibraryRootVM vmMediaLibraryRoot)
        {
            ClmPlayerVM = vmClmPlayer;
            FindPresentationMediaLibraryRootVM = vmMediaLibraryRoot;
            IsFindPresentationClmPlayerVisible = false;
            FindPresentationClmPlayerVM = null;
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // FullScreenPopupVM is still null here, so this only clears the grayed-out flag and
            // points FullScreenPopupVM at the main player.
            OpenFullScreenGrayedOutPopup(false);
            UpdateSubscriptions();
        }

        /// <summary>
        /// Because it clears the earlier Rx subscriptions and removes each handler before adding
        /// it, a second call leaves exactly one subscription per source instead of duplicates.
        /// </summary>
        private void UpdateSubscriptions()
        {
            CleanupRxDisposables();

            // WhenAnyValue emits the current values on subscribe, so the panel visibility and
            // width are computed once at construction and then again on any change to tile width,
            // present mode or edit mode.
            AddRxDisposable(this
                .WhenAnyValue(x => x.FindPresentationMediaLibraryRootVM.MediaLibraryViewModel
                    .TileViewMinimumWidth, x => x.ClmPlayerVM.PresentMode,
                    x => x.ClmPlayerVM.EditMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { UpdateFindPresentationPanel(); }));
            // Any change to the main player's popup flag re-runs the priority check that decides
            // which player the grayed-out overlay shows.
            AddRxDisposable(this.ClmPlayerVM.WhenAnyValue(x => x.IsFullScreenPopupOpen)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    OnClmPlayerFullScreenPopupOpen();
                }));
            // When the side panel's child player is replaced, the ref argument lets the helper
            // dispose the old popup subscription and store the new one in the same field.
            AddRxDisposable(this.WhenAnyValue(x => x.FindPresentationClmPlayerVM)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    OnClmPlayerVMChanged(FindPresentationClmPlayerVM,
                        ref _onFindPresentationClmPlayer_FullScreenPopupOpenDisposable);
                }));
            AddRxDisposable(this.WhenAnyValue(x => x.PresentModeFindPresentationClmPlayerVM)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    OnClmPlayerVMChanged(PresentModeFindPresentationClmPlayerVM,
                        ref _onPresentModeFindPresentationClmPlayer_FullScreenPopupOpenDisposable);
                }));
            // True if any of the three layers is open. For example, if the grayed-out overlay is
            // open while the main player shows nothing, the result is true and slide viewing
            // pauses.
            AddRxDisposable(this
                .WhenAnyValue(x => x.IsFullScreenBlurredOutPopupOpen, x => x.IsFullScreenGrayedOutPopupOpen,
                    x => x.ClmPlayerVM.IsShowingAnyPopup, (x1, x2, x3) => x1 || x2 || x3)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OnAnyFullScreenPopupOpen));
            // Keeps the combined flag in step with the two mirrored flags below.
            AddRxDisposable(this.WhenAnyValue(x => x.IsShowingModal, x => x.IsShowingPrompt)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { IsShowingModalOrPrompt = IsShowingPrompt || IsShowingModal; }));
            // These three bindings mirror the main player's modal state onto this page without an
            // ObserveOn step.
            AddRxDisposable(this.ClmPlayerVM.WhenAnyValue(x => x.IsShowingModal)
                .BindTo(this, x => x.IsShowingModal));
            AddRxDisposable(this.ClmPlayerVM.WhenAnyValue(x => x.IsShowingPrompt)
                .BindTo(this, x => x.IsShowingPrompt));
            AddRxDisposable(this.ClmPlayerVM.WhenAnyValue(x => x.ModalVM)
                .BindTo(this, x => x.ModalVM));
            // True only while presenting. If IsAnyFullScreenPopupOpen is true but PresentMode is
            // Normal, the result is false.
            AddRxDisposable(this
                .WhenAnyValue(x => x.IsAnyFullScreenPopupOpen, x => x.ClmPlayerVM.IsShowingAnyPopupInPresentModeOrPresenterView, x => x.ClmPlayerVM.PresentMode,
                    (isAnyPopupOpen, isClmPlayerAnyPopupInPresentModeOrPresenterView, clmPlayerPresentMode) =>
                        (isAnyPopupOpen || isClmPlayerAnyPopupInPresentModeOrPresenterView) && clmPlayerPresentMode == ClmPresentState.Present)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, x => x.IsShowingAnyPopupInPresentMode));

            // Each handler is removed before it is added so that repeated calls attach it only
            // once.
            ClmPlayerVM.OnFindPresentationEvent -= OnPresentModeFindPresentation;
            ClmPlayerVM.OnFindPresentationEvent += OnPresentModeFindPresentation;
            ClmPlayerVM.OnFindCurrentPresentationEvent -= OnPresentModeFindCurrentPresentation;
            ClmPlayerVM.OnFindCurrentPresentationEvent += OnPresentModeFindCurrentPresentation;
            ClmPlayerVM.OnBeforePresentModeEndEvent -= OnBeforePresentModeEnd;
            ClmPlayerVM.OnBeforePresentModeEndEvent += OnBeforePresentModeEnd;
            ClmPlayerVM.OnBeforeProcessNaviActionEvent -= OnBeforeProcessNaviAction;
            ClmPlayerVM.OnBeforeProcessNaviActionEvent += OnBeforeProcessNaviAction;
            // The same remove-then-add pattern prevents a duplicate aggregator subscription.
            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().
                Unsubscribe(OnPresentModeFindPresentationClose);
            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().
                Subscribe(OnPresentModeFindPresentationClose);
        }

        /// <summary>
        /// The previous subscription is always disposed first. A null player only drops it, and a
        /// non-null player gets a fresh subscription routed to the shared priority check.
        /// </summary>
        private void OnClmPlayerVMChanged(IVMClmPlayer clmPlayerVM, ref IDisposable? onFullScreenPopupOpenDisposable)
        {
            onFullScreenPopupOpenDisposable?.Dispose();

            if (clmPlayerVM != null)
            {
                onFullScreenPopupOpenDisposable = clmPlayerVM.WhenAnyValue(x => x.IsFullScreenPopupOpen)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => { OnClmPlayerFullScreenPopupOpen(); });
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so the order sets priority: the main player first, then
        /// the side-panel child, then the present-mode child. The first one with an open popup
        /// becomes FullScreenPopupVM, and if none has one the overlay is closed.
        /// </summary>
        private void OnClmPlayerFullScreenPopupOpen()
        {
            if (!CheckIfFullScreenPopupOpen(this.ClmPlayerVM) &&
                !CheckIfFullScreenPopupOpen(FindPresentationClmPlayerVM) &&
                !CheckIfFullScreenPopupOpen(PresentModeFindPresentationClmPlayerVM))
            {
                OpenFullScreenGrayedOutPopup(false);
            }
        }

        /// <summary>
        /// The check also opens the grayed-out overlay for the matching player as a side effect.
        /// </summary>
        private bool CheckIfFullScreenPopupOpen(IVMClmPlayer clmPlayerVM)
        {
            if (clmPlayerVM is { IsFullScreenPopupOpen: true })
            {
                OpenFullScreenGrayedOutPopup(true, clmPlayerVM);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opening needs both isOpen and a player that reports an open popup. Any other combination
        /// closes the overlay, asks the current FullScreenPopupVM to close its popup and then falls
        /// back to the main player, so closing through a child player also shuts that child's
        /// popup.
        /// </summary>
        private void OpenFullScreenGrayedOutPopup(bool isOpen, IVMClmPlayer clmPlayerVM = null)
        {
            if (isOpen && clmPlayerVM is { IsFullScreenPopupOpen: true })
            {
                IsFullScreenGrayedOutPopupOpen = true;
                FullScreenPopupVM = clmPlayerVM;
            }
            else
            {
                IsFullScreenGrayedOutPopupOpen = false;
                FullScreenPopupVM?.EnsureFullScreenPopupClosed();
                FullScreenPopupVM = ClmPlayerVM;
            }
        }

        /// <summary>
        /// The flag is stored before pausing or resuming, so bindings see the new state first.
        /// Slide viewing resumes only when all three layers are closed.
        /// </summary>
        private void OnAnyFullScreenPopupOpen(bool isAnyFullScreenPopupOpen)
        {
            IsAnyFullScreenPopupOpen = isAnyFullScreenPopupOpen;
            if (isAnyFullScreenPopupOpen)
            {
                ClmPlayerVM?.PauseViewingSlide();
            }
            else
            {
                ClmPlayerVM?.ResumeViewingSlide();
            }
        }

        /// <summary>
        /// Acts only on a sender that is presenting and whose Pres.Id passes IsSomething and equals
        /// the main player's Id. Before presenting stops, it closes the grayed-out overlay and then
        /// any present-mode find overlay.
        /// </summary>
        private void OnBeforePresentModeEnd(object sender, RoutedEventArgs e)
        {
            if (sender is IVMClmPlayer vmClmPlayer && vmClmPlayer.PresentMode == ClmPresentState.Present &&
                ClmPlayerVM != null &&
                vmClmPlayer.Pres.Id.IsSomething() &&
                vmClmPlayer.Pres.Id.Equals(ClmPlayerVM.Pres.Id))
            {
                OpenFullScreenGrayedOutPopup(false);
                if (IsPresentModeFindPresentationOpen)
                {
                    if (IsPresentModeFindPresentationClmPlayerVisible)
                    {
                        // The child player is closed before the overlay itself so it is not left
                        // open behind it.
                        PresentModeFindPresentationClmPlayerVM?.CloseClmPlayer();
                    }

                    OnPresentModeFindPresentationClose();
                }
            }
        }

        /// <summary>
        /// Intercepts navigation from the presenting main player while its presenter view is
        /// closed. For eStartNewPres, each request peels off one layer and cancels. For example,
        /// with the grayed-out popup and the find overlay both open, the first request closes the
        /// popup, the second closes the overlay, and the third proceeds.
        /// </summary>
        private void OnBeforeProcessNaviAction(object sender, BeforeProcessNaviActionEventArgs args)
        {
            if (args != null)
            {
                if (sender is IVMClmPlayer vmClmPlayer && vmClmPlayer.PresentMode == ClmPresentState.Present &&
                    ClmPlayerVM is { PresenterView: { IsOpen: false } } &&
                    vmClmPlayer.Pres.Id.IsSomething() &&
                    vmClmPlayer.Pres.Id.Equals(ClmPlayerVM.Pres.Id))
                {
                    if (args.eAction == Actions.eStartNewPres)
                    {
                        if (IsFullScreenGrayedOutPopupOpen)
                        {
                            OpenFullScreenGrayedOutPopup(false);
                            args.isCancelled = true;
                            return;
                        }

                        // Cancels only when the library reports that it actually closed a
                        // full-screen popup. A false or null result falls through to the next
                        // layer.
                        if (FindPresentationMediaLibraryRootVM?.MediaLibraryViewModel?.CloseFullScreenPopups() == true)
                        {
                            args.isCancelled = true;
                            return;
                        }

                        // If the find overlay is not open either, the action is left uncancelled
                        // and proceeds.
                        if (IsPresentModeFindPresentationOpen)
                        {
                            if (IsPresentModeFindPresentationClmPlayerVisible)
                            {
                                PresentModeFindPresentationClmPlayerVM?.CloseClmPlayer();
                            }

                            OnPresentModeFindPresentationClose();
                            args.isCancelled = true;
                        }
                    }
                    else
                    {
                        // Any other action is blocked while the find overlay is open, and the
                        // overlay stays open.
                        if (IsPresentModeFindPresentationOpen)
                        {
                            args.isCancelled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Slide sorter initialisation is turned off in both cases. The shared library switches
        /// into find mode only when find is available, which means a custom presentation in a
        /// single-window layout.
        /// </summary>
        public void Init()
        {
            if (IsFindPresentationAvailable)
            {
                ClmPlayerVM.InitialSlideSorterMode = false; // don't initialize a slide sorter
                InitMediaLibraryView(true);
            }
            else
            {
                ClmPlayerVM.InitialSlideSorterMode = false; // don't initialize a slide sorter
            }
        }

        /// <summary>
        /// Visible only in Normal present state with new or edit mode. The width is the library's
        /// tile minimum width times two plus 30, so a width of 200 gives 430, and a hidden panel
        /// gives 0.
        /// </summary>
        private void UpdateFindPresentationPanel()
        {
            IsFindPresentationVisible = IsFindPresentationAvailable &&
                ClmPlayerVM.PresentMode == ClmPresentState.Normal && ClmPlayerVM.IsNewOrEditMode;
            FindPresentationPaneMinimumWidth = IsFindPresentationVisible
                ? (FindPresentationMediaLibraryRootVM.MediaLibraryViewModel.TileViewMinimumWidth * 2) + 30
                : 0;
        }

        /// <summary>
        /// Entering find mode saves the view mode and filters visibility, then forces tile view and
        /// hides filters. Leaving writes back whatever the two fields hold, so the entering call
        /// must come first for the original settings to return.
        /// </summary>
        private void InitMediaLibraryView(bool isFindPresentation)
        {
            if (IsFindPresentationAvailable
                && FindPresentationMediaLibraryRootVM != null) // to avoid when user is in GLW online offline preview, with present button diabled
            {
                FindPresentationMediaLibraryRootVM.IsFindPresentationMode = isFindPresentation;
                if (isFindPresentation)
                {
                    _mediaLibraryViewMode =
                        FindPresentationMediaLibraryRootVM.MediaLibraryTopBarViewModel.SelectedDataViewMode;
                    FindPresentationMediaLibraryRootVM.MediaLibraryTopBarViewModel.SelectedDataViewMode = DataViewMode.TileView;
                }
                else
                {
                    FindPresentationMediaLibraryRootVM.MediaLibraryTopBarViewModel.SelectedDataViewMode =
                        _mediaLibraryViewMode;
                }

                if (isFindPresentation)
                {
                    _mediaLibraryIsFiltersVisible =
                        ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>()
                            .IsFiltersPanelVisible; // store current media filters pane status
                    ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>().IsFiltersPanelVisible = false;
                }
                else
                {
                    ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>().IsFiltersPanelVisible =
                        _mediaLibraryIsFiltersVisible; // restore current media filters pane status
                }
            }
        }

        /// <summary>
        /// Layers present-mode find over normal find mode. The view mode is saved only if normal
        /// find mode was not already active, because in that case _mediaLibraryViewMode already
        /// holds the pre-find mode and saving again would capture TileView.
        /// </summary>
        private void InitPresentModeMediaLibraryView(bool isFindPresentation)
        {
            if (IsPresentModeFindPresentationAvailable
                && FindPresentationMediaLibraryRootVM != null) // to avoid when user is in GLW online offline preview, with present button diabled
            {
                if (isFindPresentation)
                {
                    // save the current IsFindPresentationMode according the view
                    _lastFindPresentationMode = FindPresentationMediaLibraryRootVM.IsFindPresentationMode;
                    FindPresentationMediaLibraryRootVM.IsFindPresentationMode = false;
                }
                else
                {
                    // restore the IsFindPresentationMode according the view
                    FindPresentationMediaLibraryRootVM.IsFindPresentationMode = _lastFindPresentationMode;
                }

                // Set after IsFindPresentationMode has been saved or restored, so the library
                // never has both modes on at once while the overlay is open.
                FindPresentationMediaLibraryRootVM.IsPresentModeFindPresentationMode = isFindPresentation;
                if (isFindPresentation)
                {
                    if (!_lastFindPresentationMode)
                    {
                        _mediaLibraryViewMode =
                            FindPresentationMediaLibraryRootVM.MediaLibraryTopBarViewModel.SelectedDataViewMode;
                    }

                    FindPresentationMediaLibraryRootVM.MediaLibraryTopBarViewModel.SelectedDataViewMode = DataViewMode.TileView;
                }
                else
                {
                    FindPresentationMediaLibraryRootVM.MediaLibraryTopBarViewModel.SelectedDataViewMode =
                        _mediaLibraryViewMode;
                }

                if (isFindPresentation)
                {
                    _mediaLibraryIsFiltersVisible =
                        ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>()
                            .IsFiltersPanelVisible; // store current media filters pane status
                    ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>().IsFiltersPanelVisible = false;
                }
                else
                {
                    ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModel>().IsFiltersPanelVisible =
                        _mediaLibraryIsFiltersVisible; // restore current media filters pane status
                }
            }
        }

        /// <summary>
        /// Does nothing unless the side panel is visible. Otherwise it cleans up and clears both
        /// child players before installing the new one in find mode.
        /// </summary>
        public void OpenFindPresentationClmPlayer(IVMClmPlayer vmClmPlayer)
        {
            if (!IsFindPresentationVisible)
            {
                return;
            }

            CleanUpFindPresentationClmPlayer();
            FindPresentationClmPlayerVM = vmClmPlayer;
            FindPresentationClmPlayerVM.IsFindPresentationMode = true;
            IsFindPresentationClmPlayerVisible = true;
        }

        /// <summary>
        /// Works the same way for the present-mode overlay, but the overlay must already be open.
        /// The side-panel child is also cleared here.
        /// </summary>
        public void OpenPresentModeFindPresentationClmPlayer(IVMClmPlayer vmClmPlayer)
        {
            if (!IsPresentModeFindPresentationOpen)
            {
                return;
            }

            CleanUpFindPresentationClmPlayer();
            PresentModeFindPresentationClmPlayerVM = vmClmPlayer;
            PresentModeFindPresentationClmPlayerVM.IsPresentModeFindPresentationMode = true;
            IsPresentModeFindPresentationClmPlayerVisible = true;
        }

        /// <summary>
        /// The four player events are unhooked before CleanUp so the player cannot call back into
        /// this page during or after teardown. Clearing the library makes later library
        /// initialisation skip its work through the null checks.
        /// </summary>
        public void CleanUpClmPlayer()
        {
            if (ClmPlayerVM != null)
            {
                ClmPlayerVM.OnFindPresentationEvent -= OnPresentModeFindPresentation;
                ClmPlayerVM.OnFindCurrentPresentationEvent -= OnPresentModeFindCurrentPresentation;
                ClmPlayerVM.OnBeforePresentModeEndEvent -= OnBeforePresentModeEnd;
                ClmPlayerVM.OnBeforeProcessNaviActionEvent -= OnBeforeProcessNaviAction;
            }

            ClmPlayerVM?.CleanUp();
            FindPresentationMediaLibraryRootVM = null;
        }

        /// <summary>
        /// Setting each child to null also fires its WhenAnyValue subscription, which disposes that
        /// child's popup subscription.
        /// </summary>
        private void CleanUpFindPresentationClmPlayer()
        {
            FindPresentationClmPlayerVM?.CleanUp();
            FindPresentationClmPlayerVM = null;
            PresentModeFindPresentationClmPlayerVM?.CleanUp();
            PresentModeFindPresentationClmPlayerVM = null;
        }

        /// <summary>
        /// Bound as the side pane's minimum width and written only by UpdateFindPresentationPanel.
        /// </summary>
        public double FindPresentationPaneMinimumWidth
        {
            get => this._findPresentationPaneMinimumWidth;
            set => this.RaiseAndSetIfChangedTS(ref this._findPresentationPaneMinimumWidth, value);
        }

        /// <summary>
        /// Method for when we navigating away from Clm Player without organic user action.
        /// Otherwise in general we should rely on OnBeforeCloseTab method
        /// </summary>
        public void OnCloseClmPlayer()
        {
            // Library settings are restored first, while FindPresentationMediaLibraryRootVM and
            // the availability check are still usable, and the subscriptions are dropped
            // afterwards.
            InitMediaLibraryView(false); // restore the MediaLibraryFilters panel status
            CleanupRxDisposables();
            _onFindPresentationClmPlayer_FullScreenPopupOpenDisposable?.Dispose();
            _onPresentModeFindPresentationClmPlayer_FullScreenPopupOpenDisposable?.Dispose();
            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().
                Unsubscribe(OnPresentModeFindPresentationClose);
        }

        /// <summary>
        /// Method for when Find Presentation closes without organic user action
        /// </summary>
        public void OnCloseFindPresentationClmPlayer()
        {
            // Both visibility flags are cleared before the players are cleaned up, so views hide
            // before their view models are released.
            IsFindPresentationClmPlayerVisible = false;
            IsPresentModeFindPresentationClmPlayerVisible = false;
            CleanUpFindPresentationClmPlayer();
        }

        #endregion

        #region Findpresentation Panel

        /// <summary>
        /// In a single-window layout this opens the overlay for browsing only, without preselecting
        /// the current presentation. Its returned task is not awaited, so the open flag is set
        /// later, once the content capture completes. Other layouts show the player's own media
        /// library instead.
        /// </summary>
        private void OnPresentModeFindPresentation(object sender, RoutedEventArgs e)
        {
            if (IClmWindowingLayout.IsSingleWindow)
            {
                if (sender is IVMClmPlayer vmClmPlayer && ClmPlayerVM != null &&
                    vmClmPlayer.Pres.Id.IsSomething() &&
                    vmClmPlayer.Pres.Id.Equals(ClmPlayerVM.Pres.Id))
                {
                    OpenPresentModeFindPresentation(false);
                }
            }
            else // mass email online offline preview
            {
                ClmPlayerVM?.ShowMediaLibrary();
            }
        }

        /// <summary>
        /// Leaves other layouts untouched. When the presenter view is open, find opens there for
        /// the current presentation; otherwise the overlay opens with the current presentation
        /// preselected.
        /// </summary>
        private void OnPresentModeFindCurrentPresentation(object sender, RoutedEventArgs e)
        {
            if (!IClmWindowingLayout.IsSingleWindow) // mass email online offline preview
            {
                return;
            }

            if (sender is IVMClmPlayer vmClmPlayer
                && ClmPlayerVM != null
                && vmClmPlayer.Pres.Id.IsSomething()
                && vmClmPlayer.Pres.Id.Equals(ClmPlayerVM.Pres.Id))
            {
                var presenterView = ClmPlayerVM?.PresenterView;
                if (presenterView is { IsOpen: true })
                {
                    presenterView.PresenterViewVM.OpenFindPresentation(true);
                }
                else
                {
                    OpenPresentModeFindPresentation(true);
                }
            }
        }

        /// <summary>
        /// The slide tray and toolbar are closed and the toolbar disabled, and the library is
        /// switched into present-mode find mode. The current content is then captured as the
        /// blurred background, and only after that is the open flag set, so the overlay never shows
        /// without its background.
        /// </summary>
        private async Task OpenPresentModeFindPresentation(bool isCurrentPresentation)
        {
            if (!IsPresentModeFindPresentationAvailable || ClmPlayerVM == null)
            {
                return;
            }

            ClmPlayerVM.IsSlideTrayOpen = false;
            ClmPlayerVM.IsToolbarOpen = false;
            ClmPlayerVM.IsToolbarDisabled = true;

            InitPresentModeMediaLibraryView(true);
            await OpenFullScreenBlurredOutPopup(true);
            IsPresentModeFindPresentationOpen = true;
            if (isCurrentPresentation)
            {
                // Opens the presentation the main player is showing, at its current key message.
                FindPresentationMediaLibraryRootVM?.OpenPresentationInNormalMode(ClmPlayerVM.Pres.Id,
                    ClmPlayerVM.VmClmContentViewer.CLMContent.KeyMessage.KeyMessageId);
            }
        }

        /// <summary>
        /// The capture is awaited before the flag flips, so the background is ready when the
        /// overlay appears. Closing leaves the last image in place.
        /// </summary>
        private async Task OpenFullScreenBlurredOutPopup(bool isOpen)
        {
            if (isOpen)
            {
                FullScreenBlurredOutPopupBackground = await ClmPlayerVM.GetCurrentClmContentCapture();
            }

            IsFullScreenBlurredOutPopupOpen = isOpen;
        }

        /// <summary>
        /// The guard makes repeated closes a no-op, such as the aggregator event arriving after
        /// OnBeforePresentModeEnd already closed the overlay.
        /// </summary>
        private void OnPresentModeFindPresentationClose()
        {
            if (!IsPresentModeFindPresentationOpen)
            {
                return;
            }

            // With false no await is reached, so the call finishes synchronously and the blurred
            // flag is cleared before the lines below run.
            OpenFullScreenBlurredOutPopup(false);
            IsPresentModeFindPresentationOpen = false;
            InitPresentModeMediaLibraryView(false); // restore current media filters pane status
            ClmPlayerVM.IsToolbarDisabled = false;
        }

        /// <summary>
        /// The reactive property paths go through this property and so follow a replacement player.
        /// The C# event handlers stay on the instance that was present when UpdateSubscriptions
        /// ran.
        /// </summary>
        public IVMClmPlayer ClmPlayerVM
        {
            set => this.RaiseAndSetIfChangedTS(ref this._vmClmPlayer, value);
            get => this._vmClmPlayer;
        }

        /// <summary>
        /// Setting this fires the subscription that rewires the child popup subscription.
        /// </summary>
        public IVMClmPlayer FindPresentationClmPlayerVM
        {
            set => this.RaiseAndSetIfChangedTS(ref this._vmFindPresentationClmPlayer, value);
            get => this._vmFindPresentationClmPlayer;
        }

        /// <summary>
        /// Set to null by CleanUpClmPlayer, and the library helpers check for that null before use.
        /// </summary>
        public IMediaLibraryRootVM FindPresentationMediaLibraryRootVM
        {
            set => this.RaiseAndSetIfChangedTS(ref this._vmFindPresentationMediaLibraryRoot, value);
            get => this._vmFindPresentationMediaLibraryRoot;
        }

        /// <summary>
        /// IsFindPresentationVisible determines visibility of find presentation button
        /// and placement of media and find presentation panel
        /// </summary>
        public bool IsFindPresentationVisible
        {
            set => this.RaiseAndSetIfChangedTS(ref this._isFindPresentationVisible, value);
            get => this._isFindPresentationVisible;
        }

        public bool IsFindPresentationClmPlayerVisible
        {
            set => this.RaiseAndSetIfChangedTS(ref this._isFindPresentationClmPlayerVisible, value);
            get => this._isFindPresentationClmPlayerVisible;
        }

        /// <summary>
        /// IsCustomPresentation property reports whether the presenation is Custom type or not
        /// </summary>
        private bool IsCustomPresentation => this.ClmPlayerVM.Pres.IsCustom;

        /// <summary>
        /// IsFindPresentationAvailable property reports whether the
        /// Find Presenation button should appear in the UI or not
        /// </summary>
        private bool IsFindPresentationAvailable =>
            this.IsCustomPresentation && IClmWindowingLayout.IsSingleWindow;

        public bool IsFullScreenBlurredOutPopupOpen
        {
            set => this.RaiseAndSetIfChangedTS(ref this._isFullScreenBlurredOutPopupOpen, value);
            get => this._isFullScreenBlurredOutPopupOpen;
        }

        public bool IsAnyFullScreenPopupOpen
        {
            set => this.RaiseAndSetIfChangedTS(ref this._isAnyFullScreenPopupOpen, value);
            get => this._isAnyFullScreenPopupOpen;
        }

        public bool IsFullScreenGrayedOutPopupOpen
        {
            set => this.RaiseAndSetIfChangedTS(ref this._isFullScreenGrayedOutPopupOpen, value);
            get => this._isFullScreenGrayedOutPopupOpen;
        }

        /// <summary>
        /// Computed on each read with no change notification, so callers get the present state at
        /// call time.
        /// </summary>
        public bool IsPresentModeFindPresentationAvailable =>
            ClmPlayerVM?.PresentMode == ClmPresentState.Present;

        /// <summary>
        /// IsPresentModeFindPresentationOpen determines visibility of find presentation while in present mode
        /// </summary>
        public bool IsPresentModeFindPresentationOpen
        {
            set => this.RaiseAndSetIfChangedTS(ref this._isPresentModeFindPresentationOpen, value);
            get => this._isPresentModeFindPresentationOpen;
        }

        public bool IsPresentModeFindPresentationClmPlayerVisible
        {
            set => this.RaiseAndSetIfChangedTS(ref this._isPresentModeFindPresentationClmPlayerVisible, value);
            get => this._isPresentModeFindPresentationClmPlayerVisible;
        }

        public IVMClmPlayer PresentModeFindPresentationClmPlayerVM
        {
            set => this.RaiseAndSetIfChangedTS(ref this._vmPresentModeFindPresentationClmPlayer, value);
            get => this._vmPresentModeFindPresentationClmPlayer;
        }

        /// <summary>
        /// Holds the captured player content that the blurred overlay displays.
        /// </summary>
        public ImageSource FullScreenBlurredOutPopupBackground
        {
            set => this.RaiseAndSetIfChangedTS(ref this._fullScreenBlurredOutPopupBackground, value);
            get => this._fullScreenBlurredOutPopupBackground;
        }

        /// <summary>
        /// The player whose popup the grayed-out overlay shows. It is the main player whenever no
        /// child popup is open.
        /// </summary>
        public IVMClmPlayer FullScreenPopupVM
        {
            set => this.RaiseAndSetIfChangedTS(ref this._fullScreenPopupVM, value);
            get => this._fullScreenPopupVM;
        }

        /// <summary>
        /// Gets or sets the ModalVM
        /// </summary>
        public IModalVM ModalVM
        {
            // Mirrored from the main player's ModalVM by a binding in UpdateSubscriptions.
            get => this._modalVM;
            set => this.RaiseAndSetIfChangedTS(ref this._modalVM, value);
        }

        private IModalVM _modalVM;

        /// <summary>
        /// Gets or sets whether the VM is showing a modal
        /// </summary>
        public bool IsShowingModal
        {
            get => this._isShowingModal;
            set => this.RaiseAndSetIfChangedTS(ref this._isShowingModal, value);
        }

        private bool _isShowingModal;

        /// <summary>
        /// Gets or sets whether the VM is showing a prompt
        /// </summary>
        public bool IsShowingPrompt
        {
            get => this._isShowingPrompt;
            set => this.RaiseAndSetIfChangedTS(ref this._isShowingPrompt, value);
        }

        private bool _isShowingPrompt;

        /// <summary>
        /// Gets or sets whether the VM is showing a modal or a prompt
        /// </summary>
        public bool IsShowingModalOrPrompt
        {
            get => this._isShowingModalOrPrompt;
            // Recomputed from IsShowingModal and IsShowingPrompt whenever either one changes.
            set => this.RaiseAndSetIfChangedTS(ref this._isShowingModalOrPrompt, value);
        }

        private bool _isShowingModalOrPrompt;

        /// <summary>
        /// Gets or sets whether the VM is showing s popup while in present mode or presenter view
        /// </summary>
        public bool IsShowingAnyPopupInPresentMode
        {
            get => this._isShowingAnyPopupInPresentMode;
            // Written only by the binding that combines the overlay flags with PresentMode.
            set => this.RaiseAndSetIfChangedTS(ref this._isShowingAnyPopupInPresentMode, value);
        }

        private bool _isShowingAnyPopupInPresentMode;

        #endregion
    }
}
