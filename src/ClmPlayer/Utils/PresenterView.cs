/*
 * Runs a second window for the presenter that mirrors a running slideshow, and when more than one
 * display exists it places that window and the slideshow window on different screens. Open checks
 * availability, presenting state and the opener's decision, then ManagePresenterView builds the
 * view model and window and positions both windows through SetScreens and SetScreen; Close
 * reverses this. A static field shared by all instances records which presenter view was last
 * active, and it is updated when a slideshow window activates. A subject flags screen moves in
 * progress, and Rx subscriptions keep the popup flag and the slideshow-actions flag in step with
 * IsOpen and IsActive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ClmPlayer.View.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using ClmPlayer.View.Windows;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using DisplayFunctions;

using Prism.Events;
using ReactiveUI;
using MelneDor.Common;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models.DataModels;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Foundation;
using MsWindowState = Tortenex.CrmDesktop.Views.Windows.WindowState;
using Rect = System.Windows.Rect;

namespace ClmPlayer.Utils
{
    public class PresenterView : BindableBaseThreadSafe, IPresenterView
    {
        private PresenterWindow _presenterWindow;

        /// <summary>
        /// Shared by every instance, so when one presenter view becomes active it clears IsActive
        /// on the one recorded before it.
        /// </summary>
        private static IPresenterView _lastActivePresenterView = null;

        private ClmPlayer.ViewModel.IVMPresenterWindow _presenterWindowVM;
        private ISlideshowMirrorSource _slideshowMirrorSource;
        private IEventAggregator _eventAggregator;
        private IAppSettingsService _appSettings;
        private ILogUtils _logger;
        private readonly ICrmWindowProvider _windowProvider;

        private IPresenterViewOpener _opener;
        private bool _isOpen;
        private bool _areSlideshowActionsDisabled;

        private bool _isAnyPopupOpen;
        private bool _isActive;
        private bool _swapScreens;
        private NormalViewWindowState _normalViewWindowState;

        private IDisposable _updateSlideShowDisposable;
        /// <summary>
        /// Subscriptions added here are disposed together by CleanupRxDisposables, which CleanUp
        /// calls.
        /// </summary>
        public void AddRxDisposable (IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }
        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x => x.Dispose());
            _rxDisposables.Clear();
        }
        private readonly List<IDisposable> _rxDisposables = new();

        /// <summary>
        /// Starts false and is true while windows are being moved between screens, so
        /// CheckActivePresenterWindow ignores activation events caused by the move.
        /// </summary>
        private readonly BehaviorSubject<bool> _isScreenSwapInProgressSubject = new(false);

        public PresenterView(ISlideshowMirrorSource slideshowMirrorSource, IEventAggregator eventAggregator, IAppSettingsService appSettings, ILogUtils logger)
        {
            _slideshowMirrorSource = slideshowMirrorSource;
            _eventAggregator = eventAggregator;
            _appSettings = appSettings;
            _logger = logger;

            _windowProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICrmWindowProvider>();
            _opener = new PresenterViewOpener(slideshowMirrorSource, appSettings,
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppStateProvider>(),
                CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>());

            // Copies the view model's popup flag onto IsAnyPopupOpen on the UI thread;
            // WhenAnyValue follows the PresenterViewVM property chain, so each newly assigned view
            // model is picked up.
            AddRxDisposable(this.WhenAnyValue(x => x.PresenterViewVM.IsAnyPopupOpen).ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.IsAnyPopupOpen));
        }

        /// <summary>
        /// Makes this instance the one recorded active view while its slideshow is presenting, and
        /// deactivates the previous one; it does nothing while a screen swap is in progress.
        /// </summary>
        void CheckActivePresenterWindow()
        {
            if (IsScreenSwapInProgress) return;

            // A closed view whose slideshow mirror id matches the recorded active view clears the
            // record instead of taking it over.
            if (!IsOpen && _lastActivePresenterView != null)
            {
                if (_slideshowMirrorSource?.SlideshowMirrorId == _lastActivePresenterView.SlideshowMirrorSource?.SlideshowMirrorId)
                {
                    _lastActivePresenterView = null; //slideshow was closed, show there's no active for this slideshow
                    return;
                }
            }

            // Only a presenting slideshow claims the active slot; IsActive is set only while a
            // view model exists, that is, between opening and closing.
            if (this != _lastActivePresenterView && SlideshowMirrorSource.IsPresenting)
            {
                if (_lastActivePresenterView != null)
                {
                    _lastActivePresenterView.IsActive = false;
                }

                _lastActivePresenterView = this;

                if (PresenterViewVM != null)
                {
                    IsActive = true;
                }
            }
        }

        /// <summary>
        /// Acts only when the activated window is this slideshow's own window, matched by window
        /// handle.
        /// </summary>
        void SlideshowWindow_Activated(object sender, WindowActivatedEventArgs args)
        {
            var window = sender as WindowBase;
            if (window != null && _slideshowMirrorSource.SlideshowWindow?.WindowHandle == window.WindowHandle)
            {
                CheckActivePresenterWindow();
            }
        }

        public bool IsAvailable => !IsSingleScreen;

        /// <summary>
        /// Counts the screens on every read, so the result follows displays being added or removed
        /// at run time; IsAvailable is its negation.
        /// </summary>
        public bool IsSingleScreen => Display.GetAllScreens().Count() == 1;

        public bool IsOpen
        {
            get => _isOpen;
            private set => SetProperty(ref _isOpen, value);
        }

        public ISlideshowMirrorSource SlideshowMirrorSource => _slideshowMirrorSource;
        public ClmPlayer.ViewModel.VMClmContentViewer NextSlideClmContentViewerVM => PresenterViewVM.NextSlideClmContentViewerVM;

        public bool AreSlideshowActionsDisabled
        {
            get => _areSlideshowActionsDisabled;
            private set => SetProperty(ref _areSlideshowActionsDisabled, value);
        }
        public bool IsAnyPopupOpen
        {
            get => _isAnyPopupOpen;
            private set => SetProperty(ref _isAnyPopupOpen, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }
        public IAttendeeSlideViewNavigation AttendeeViewSlideNavigation => PresenterViewVM.SlideTrayVM;

        public bool IsVirtualCursorOpenOnSingleScreen =>
            IsActive && IsSingleScreen && PresenterViewVM.MirrorClmContentControlVM.IsPointerOpen;

		/// <summary>
		/// A BehaviorSubject replays its current value, so a new subscriber learns at once whether
		/// a swap is running.
		/// </summary>
		public IObservable<bool> IsScreenSwapInProgressObservable => _isScreenSwapInProgressSubject.AsObservable();

		public bool IsScreenSwapInProgress => _isScreenSwapInProgressSubject.Value;

		/// <summary>
		/// Releases the opener, the slideshow reference and all registered subscriptions, and then
		/// disposes the swap subject.
		/// </summary>
		public void CleanUp()
        {
            _opener?.CleanUp();
            _opener = null;

            _slideshowMirrorSource = null;
            CleanupRxDisposables();
            _isScreenSwapInProgressSubject?.Dispose();
        }

        /// <summary>
        /// Snapshot handed on to a later presenter view: the saved slideshow window state, plus
        /// Open or DoNotOpen depending on whether this view is open; an explicit Open or DoNotOpen
        /// overrides the settings in PresenterViewOpener.ShouldOpen.
        /// </summary>
        public PresenterViewCarryoverProperties CarryoverState
        {
            get => new PresenterViewCarryoverProperties
            {
                NormalViewWindowState = _normalViewWindowState,
                OpenState = IsOpen
                    ? ClmInitialPresenterViewState.Open
                    : ClmInitialPresenterViewState.DoNotOpen
            };
        }

        public ClmPlayer.ViewModel.IVMPresenterWindow PresenterViewVM
        {
            get => _presenterWindowVM;
            set
            {
                SetProperty(ref _presenterWindowVM, value);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when there is only one screen, when the view is
        /// already open, when the slideshow is not presenting, or when the opener declines;
        /// otherwise it opens the view and returns true.
        /// </summary>
        public bool Open(ClmInitialPresenterViewState initialState)
        {
            if (!IsAvailable
                || IsOpen
                || !SlideshowMirrorSource.IsPresenting)
            {
                return false;
            }

            if (!_opener.ShouldOpen(initialState, IsSingleScreen))
                return false;

            // Removing the handler before adding it leaves exactly one subscription, however many
            // times Open runs.
            _slideshowMirrorSource.SlideshowWindow.Activated -= SlideshowWindow_Activated;
            _slideshowMirrorSource.SlideshowWindow.Activated += SlideshowWindow_Activated;
            ManagePresenterView(true);

            return true;
        }

        public void Close()
        {
            if (!IsOpen) return;

            // The finally block means the window is still torn down if detaching the handler
            // throws.
            try
            {
                if (_slideshowMirrorSource?.SlideshowWindow != null)
                {
                    _slideshowMirrorSource.SlideshowWindow.Activated -= SlideshowWindow_Activated;
                }
            }
            finally
            {
                ManagePresenterView(false);
            }
        }

        /// <summary>
        /// Opening sets the swap flag and creates the view model and window only when none exists.
        /// It places the screens unswapped, marks the view open and active, and shows the window.
        /// Closing hides the virtual pointer, drops the window, the view model and the actions
        /// subscription, and refocuses the slideshow window.
        /// </summary>
        private void ManagePresenterView(bool openPresenterView)
        {
            if (openPresenterView)
            {
                SetScreenSwapInProgress(true);

                if (_presenterWindow == null)
                {
                    PresenterViewVM = new ClmPlayer.ViewModel.VMPresenterWindow(this, CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessageService>(), _eventAggregator, _logger);
                    _presenterWindow = new PresenterWindow(PresenterViewVM);

                    // Recomputes AreSlideshowActionsDisabled whenever IsOpen or IsActive changes;
                    // it is disposed on close, so each open has a single subscription.
                    _updateSlideShowDisposable = this
                        .WhenAnyValue(x => x.IsOpen, x => x.IsActive)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => UpdateSlideshowActions());

                    // Marks the state saved by ManageSlideshowWindowState, so closing restores the
                    // slideshow window; without this flag the restore branch there is skipped.
                    if (_normalViewWindowState != null)
                        _normalViewWindowState._wasPresenterViewOpen = true;
                }

                // Every open starts from the default layout, with the presenter window on the
                // primary screen and the slideshow on the other screen.
                _swapScreens = false;
                SetScreens();

                IsOpen = true;
                IsActive = true;

                _presenterWindow.Show();
                // Queued at low UI priority so that it runs after Show; the guard drops the work
                // if Close ran first. The swap flag is released only here, and it falls a second
                // later.
                _presenterWindow.ForceOnUILow(() =>
                {
                    if (!IsOpen || PresenterViewVM == null || _presenterWindow == null) return;

                    _presenterWindow.Activate();
                    PresenterViewVM.MirrorClmContentControlVM.MirrorClmContentControl?.OpenVirtualCursor();
                    if (PresenterViewVM.PresenterView.IsSingleScreen)
                    {
                        _presenterWindow.WindowState = MsWindowState.Restored;
                        _presenterWindow.WindowState = MsWindowState.Restored;
                    }
                    SetScreenSwapInProgress(false);
                });
            }
            else
            {
                var mirrorClmContentControlViewModel = PresenterViewVM?.MirrorClmContentControlVM;
                if (mirrorClmContentControlViewModel != null)
                {
                    mirrorClmContentControlViewModel.IsPointerOpen = false;
                }

                // Clearing these flags also fires the actions subscription, which is disposed
                // further down.
                IsOpen = false;
                IsActive = false;

                if (_presenterWindow != null)
                {
                    _presenterWindow.Close();
                    _presenterWindow = null;
                }

                PresenterViewVM.Cleanup();
                PresenterViewVM = null;

                if(_updateSlideShowDisposable != null)
                {
                    _updateSlideShowDisposable.Dispose();
                    _updateSlideShowDisposable = null;
                }

                // Hands focus back to the slideshow window once the presenter window is gone.
                SlideshowMirrorSource?.SlideshowWindow?.Activate();

            }
            // When opening, this returns early because the swap flag was just set, so the active
            // record is updated on a later slideshow activation; when closing, it clears a record
            // that points at this slideshow.
            CheckActivePresenterWindow();
            UpdateSlideshowActions();
        }

        /// <summary>
        /// On multiple screens, remembers the slideshow window state when the presenter view is opening
        /// and restores it when the presenter view is closing
        /// </summary>
        /// <param name="isPresenterViewOpening">True when the presenter view is opening, false when it is closing</param>
        public void ManageSlideshowWindowState(bool isPresenterViewOpening, NormalViewWindowState carryoverNormalViewWindowState = null)
        {
            // On a single screen no state is saved or restored.
            if (IsSingleScreen)
                return;

            WindowBase slideshowWindow = SlideshowMirrorSource?.SlideshowWindow;
            if (slideshowWindow == null)
                return;

            Rect windowPos;
            ClmPlayerWindowState viewState;

            if (isPresenterViewOpening)
            {
                // Any earlier saved state is dropped first, so opening while the view is already
                // open leaves nothing to restore.
                _normalViewWindowState = null;
                if (!IsOpen)
                {
                    // In the single-window layout, a state carried over from a previous presenter
                    // view is reused as it is instead of being read from the current window.
                    if (carryoverNormalViewWindowState != null && IClmWindowingLayout.IsSingleWindow)
                    {
                        _normalViewWindowState = carryoverNormalViewWindowState;
                        return;
                    }
                    var curState = _slideshowMirrorSource.ClmPlayerVM.CurrentViewState;
                    // _wasPresenterViewOpen starts false and only ManagePresenterView sets it,
                    // when it creates a window, so a restore happens only if the presenter view
                    // actually opened.
                    _normalViewWindowState = new NormalViewWindowState
                    {
                        _viewState = curState,
                        _windowPos = new Rect(slideshowWindow.AppWindow.Position.X, slideshowWindow.AppWindow.Position.Y, slideshowWindow.Width, slideshowWindow.Height),
                        _wasPresenterViewOpen = false,
                    };

                    if (curState == ClmPlayerWindowState.Normal)
                    {
                        // Inflate with negative values shrinks each side by 100; for example, a
                        // 1920×1080 rectangle at (0,0) becomes 1720×880 at (100,100).
                        _normalViewWindowState._windowPos.Inflate(-100, -100); //to show some of the SF App behind the slide content
                    }
                }
            }
            else if (!(_normalViewWindowState is null) && _normalViewWindowState._wasPresenterViewOpen)
            {
                // The state is copied into locals and cleared before the deferred work, so a
                // second close finds nothing to restore.
                viewState = _normalViewWindowState._viewState;
                windowPos = _normalViewWindowState._windowPos;
                _normalViewWindowState = null;

                if (slideshowWindow?.WindowHandle != 0)
                {
                    slideshowWindow.ForceOnUILow(() =>
                    {
                        // The handle is checked again because the window may be gone by the time
                        // the queued callback runs.
                        if (slideshowWindow != null && slideshowWindow.WindowHandle != 0)
                        {
                            slideshowWindow.WindowState = MsWindowState.Restored;
                            slideshowWindow.MoveAndResizeMultipleScreens(windowPos.Left, windowPos.Top, windowPos.Width, windowPos.Height);
                            slideshowWindow.Height = windowPos.Height;//Setting again to ensure the height persists
                            _slideshowMirrorSource?.ClmPlayerVM?.UpdateWindowStateEx(viewState);
                        }
                    });
                }
            }
        }

        private void UpdateSlideshowActions()
        {
            // Actions are disabled only while the presenter view is both open and active.
            AreSlideshowActionsDisabled = IsOpen && IsActive;
        }

        /// <summary>
        /// Uses the primary screen and the first non-primary screen from the list, so with three or
        /// more displays the others stay unused. By default the presenter window goes to the
        /// primary screen, and _swapScreens reverses the pair.
        /// </summary>
        void SetScreens()
        {
            if (!IsAvailable || IsSingleScreen || _presenterWindow == null || _slideshowMirrorSource.SlideshowWindow == null)
            {
                return;
            }

            // Check if we can actually switch screens
            List<DisplayInfo> screens = Display.GetAllScreens();
            if (screens != null && screens.Count() > 1)
            {
                var primaryScreen = Display.FindPrimaryScreen();
                var nonPrimaryScreen = screens.FirstOrDefault(s => !s.Primary);

                if (primaryScreen != null && nonPrimaryScreen != null)
                {
                    if (_swapScreens)
                    {
                        var tmp = nonPrimaryScreen;
                        nonPrimaryScreen = primaryScreen;
                        primaryScreen = tmp;
                    }

                    SetScreen(primaryScreen, _presenterWindow);
                    SetScreen(nonPrimaryScreen, _slideshowMirrorSource.SlideshowWindow);
                }
            }
        }

        /// <summary>
        /// Setting the flag is immediate, but clearing it waits one second on a thread-pool task,
        /// so activation events arriving in that second are still ignored by
        /// CheckActivePresenterWindow.
        /// </summary>
        void SetScreenSwapInProgress(bool isSet)
        {
            if (isSet)
            {
				_isScreenSwapInProgressSubject.OnNext(true);
			}
			else
            {
				Task.Run(async () =>
				{
					await Task.Delay(1000);
                    _isScreenSwapInProgressSubject.OnNext(false);
				});
			}
        }

        /// <summary>
        /// Moves the window only when it is on a different display from the target, hiding it
        /// during the move and showing it again through the finally block on the UI queue.
        /// Afterwards the presenter window is maximized and the slideshow is made fullscreen unless
        /// the single-window layout is active.
        /// </summary>
        void SetScreen(DisplayInfo screen, WindowBase window)
        {
            bool isPresenterView = _presenterWindow == window;

            if (!Display.FindFromWindowHandle(window.WindowHandle).DeviceName.Equals(screen.DeviceName))
            {
                try
                {
                    window.Hide();

                    if (isPresenterView)
                    {
                        window.WindowState = MsWindowState.Restored;
                    }
                    else
                    {
                        _slideshowMirrorSource.EnsureFullscreen(false);
                    }

                    // The screen bounds are converted from pixels to points for that monitor
                    // before the window is moved.
                    Rect rect = new Rect(screen.Bounds.Left, screen.Bounds.Top, Win32Wrapper.PixelsToPoints((int)screen.Bounds.Width, Win32Wrapper.LengthDirection.Horizontal, screen.hMonitor), Win32Wrapper.PixelsToPoints((int)screen.Bounds.Height, Win32Wrapper.LengthDirection.Vertical, screen.hMonitor));

                    // Inset window movement if single window support
                    double widthInset = 60f;
                    double heightInset = 80f;
                    // For example, a 1920×1080 screen at (0,0) gives a 1800×920 window at (60,80),
                    // inset 60 on the left and right and 80 at the top and bottom.
                    if (IClmWindowingLayout.IsSingleWindow)
                    {
                        window.MoveAndResizeMultipleScreens(rect.Left + widthInset, rect.Top + heightInset, rect.Width - (widthInset * 2), rect.Height - (heightInset * 2));
                    }
                    else
                    {
                        window.MoveAndResizeMultipleScreens(rect.Left, rect.Top, rect.Width, rect.Height);
                    }
                }
                finally
                {
                    window.ForceOnUILow(window.Show);
                }
            }

            if (isPresenterView)
            {
                window.WindowState = MsWindowState.Maximized;
            }
            else
            {
                _slideshowMirrorSource.EnsureFullscreen(!IClmWindowingLayout.IsSingleWindow);
            }
        }

        /// <summary>
        /// Forwarded only while the view is open and the whole chain of controls exists; otherwise
        /// the popup is ignored.
        /// </summary>
        public void OpenPopup(Popup popup)
        {
            if (IsOpen)
            {
                PresenterViewVM?.MirrorClmContentControlVM?.MirrorClmContentControl?.OpenPopup(popup);
            }
        }

        /// <summary>
        /// Returns true with the mirror control's cursor position only when the view is open,
        /// mirroring is active and the virtual pointer is closed; otherwise it returns false and
        /// the default point.
        /// </summary>
        public bool GetSourceCursorPos(out Point windowCursorPos)
        {
            if (IsOpen
                && PresenterViewVM.MirrorClmContentControlVM.IsMirroringActive
                && !PresenterViewVM.MirrorClmContentControlVM.IsPointerOpen)
            {
                windowCursorPos =  PresenterViewVM.MirrorClmContentControlVM.MirrorClmContentControl.GetSourceCursorPos();
                return true;
            }

            windowCursorPos = default;
            return false;
        }

        /// <summary>
        /// Toggles which screen holds each window and repeats the placement; it does nothing on a
        /// single screen or when the view is closed. Any exception is logged and not rethrown.
        /// </summary>
        public void SwapScreens()
        {
            try
            {
                if (!IsSingleScreen && IsAvailable && IsOpen)
                {
                    _swapScreens = !_swapScreens;

                    // Make sure we wrap this in the "ZoomSharingPauseResumeEvent" events so it doesn't get paused in client, or we
                    // will get a blank screen
                    bool isChangingSharing = (_slideshowMirrorSource.SharingThisPresStatus == SharingInEngageStatus.Sharing);
                    try
                    {
                        if (isChangingSharing)
                        {
                            // Sharing is paused only if this presentation is currently being
                            // shared, and it is resumed later on the slideshow window's UI queue.
                            _eventAggregator.GetEvent<ZoomSharingPauseResumeEvent>().Publish(true);
                        }

                        SetScreenSwapInProgress(true);
                        SetScreens();
                    }
                    finally
                    {
                        SetScreenSwapInProgress(false);
                        if (isChangingSharing)
                        {
                            _slideshowMirrorSource.SlideshowWindow.ForceOnUILow(() =>
                            {
                                _eventAggregator.GetEvent<ZoomSharingPauseResumeEvent>().Publish(false);
                            });
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Yields a null task when no view model is set, which is the case while the view is
        /// closed.
        /// </summary>
        public Task<ExecResult> ShowModal(IModalVM modalVM)
        {
            return PresenterViewVM?.ShowModal(modalVM);
        }

        /// <summary>
        /// Does nothing while the view is closed. It prefers an in-window dialog when the presenter
        /// window has a XAML root and falls back to the older prompt window otherwise; neither call
        /// is awaited.
        /// </summary>
        public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Small)
        {
            if (IsOpen)
            {
                var root = _presenterWindow?.Content?.XamlRoot;
                if (root != null)
                {
                    _windowProvider.ShowDialogAsync(new UserPromptInfo(title, message, okButton),
                        root,
                        dialogSize);
                }
                else
                {
                    _windowProvider.ShowUserPromptWindowDeprecated(new UserPromptInfo(title, message, okButton), _presenterWindow, dialogSize);
                }
            }
        }

        /// <summary>
        /// Uses the same dialog choice as ShowError; it returns true only for the Primary result
        /// and false whenever the view is closed.
        /// </summary>
        public async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Small)
        {
            if (IsOpen)
            {
                var root = _presenterWindow?.Content?.XamlRoot;
                if (root != null)
                {
                    var result = await _windowProvider.ShowDialogAsync(new UserPromptInfo(title, message, cancelButton, okButton),
                        root,
                        dialogSize);
                    return result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary;
                }
                else
                {
                    var result = await _windowProvider.ShowUserPromptWindowDeprecated(new UserPromptInfo(title, message, cancelButton, okButton), _presenterWindow, dialogSize);

                    return result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only when the view is open and active and the presenter window has a non-zero
        /// handle.
        /// </summary>
        public void BringToFront()
        {
            if (IsOpen && IsActive)
            {
                if (_presenterWindow?.WindowHandle != 0)
                {
                    _presenterWindow.BringToFront();
                }
            }
        }
    }
}
