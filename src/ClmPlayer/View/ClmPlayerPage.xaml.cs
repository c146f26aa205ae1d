/*
 * Drives a presentation player page whose DataContext is the VMClmPlayer passed as the navigation
 * parameter. Page_Loaded subscribes to view-model properties with ReactiveUI and reacts by
 * resizing the slide-notes row, switching the title box between read-only and editable styles, and
 * showing or hiding the toolbar. Entering Present mode builds TransparentWindow instances holding
 * the slide tray and round action buttons. The page and every floating control share one shortcut
 * set handled by Accelerator_Invoked. A three-second timer hides the toolbar after pointer
 * inactivity, and Page_Unloaded tears down windows, timer, subscriptions and handlers.
 */
using ClmPlayer.View.Controls;
using ClmPlayer.View.Converter;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.PlayerView.Common.ViewModels;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Wrappers;
using RoutedEventArgs = Microsoft.UI.Xaml.RoutedEventArgs;
using Windows.System;
using Microsoft.UI.Windowing;
using Tortenex.CrmDesktop.ValroNor;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using WinRT;

namespace ClmPlayer.View
{
    /// <summary>
    /// ClmPlayerPage Page for the classic CLM Player
    /// </summary>
    public partial class ClmPlayerPage : Page, IModalPage 
    {
        // Keys without a named VirtualKey member
        private const VirtualKey OemPlusKey = (VirtualKey)187;
        private const VirtualKey OemMinusKey = (VirtualKey)189;

        /// <summary>
        /// One window per floating control shown in Present mode. Each field stays null until
        /// InitTransparentWindows creates it, and the create-if-null checks there mean each is
        /// built at most once per page instance.
        /// </summary>
        TransparentWindow _slideTrayTransparentWindow;
        TransparentWindow _moreActionTransparentWindow;
        TransparentWindow _nextSlideTransparentWindow;
        TransparentWindow _prevSlideTransparentWindow;
        TransparentWindow _slideTrayButtonTransparentWindow;

        /// <summary>
        /// Reaction button windows, created by InitReactionButtons with the same
        /// create-once-if-null pattern and torn down with the others in CleanUpTransparentWindows.
        /// </summary>
        TransparentWindow _reactionNegativeTransparentWindow;
        TransparentWindow _reactionPositiveTransparentWindow;
        TransparentWindow _reactionNeutralTransparentWindow;

        /// <summary>
        /// Last open height of the slide-notes row, restored when notes reopen. 40 is the fallback
        /// when the saved height is 10 or less, and it is reset to 40 each time HasSlideNotes is
        /// reported as true.
        /// </summary>
        private double _previousHeightSlideNotes = 40d;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Created lazily by CheckToolBarState with a 3000 ms interval. Its Elapsed event fires on
        /// a thread-pool thread, so the handler marshals to the UI thread before touching the view
        /// model.
        /// </summary>
        private Timer _toolBarTimer;

        /// <summary>
        /// Set true when CheckToolBarState starts the timer and false wherever the timer is
        /// stopped, in OnTimerElapsed and ShowToolBar.
        /// </summary>
        private bool _istoolBarTimerRunning;

        // Tracks subscriptions and controls so they can be disposed on teardown.
        private List<IDisposable> _rxDisposables = new List<IDisposable>();

        /// <summary>
        /// default constructor
        /// </summary>
        public ClmPlayerPage()
        {
            // InitializeComponent must run first so that TitleTextBox and the other named elements
            // exist before the lines below use them.
            InitializeComponent();
            // Resolved once here; Page_Loaded and CleanUpEvents use it for the OverlayOpenedEvent
            // subscription.
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // Attaches the full shortcut set to the page itself. The floating controls get their
            // own copies later because they live as TransparentWindow content, not under this
            // page.
            RegisterPageAccelerators(this);

            TitleTextBox.IsSpellCheckEnabled = false;
        }

        /// <summary>
        /// Get Page Title
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public string GetTitle(object a)
        {
            // Falls back to "Presentation" when the DataContext is not a VMClmPlayer or its Title
            // is null; the parameter is not used.
            return (DataContext as VMClmPlayer)?.Title ?? "Presentation";
        }

        /// <summary>
        /// event called when page if navigated to
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The navigation parameter becomes the DataContext as is. If it is not a VMClmPlayer,
            // ViewModel is null here, the back-reference is skipped, and Page_Loaded later throws.
            DataContext = e.Parameter;

            if (ViewModel != null)
            {
                // Gives the view model a back-reference to this page.
                ViewModel.ClmPlayerPage = this;
            }
        }

        /// <summary>
        /// Adds the accelerator to the page.
        /// </summary>
        /// <param name="keyModifiers">The key modifiers.</param>
        /// <param name="key">The key.</param>
        /// <param name="uiElement">The UI element.</param>
        void AddPageAccelerator(VirtualKeyModifiers keyModifiers, VirtualKey key, UIElement uiElement)
        {
            // Every accelerator, whatever element it is attached to, reports to the same
            // Accelerator_Invoked handler, which decides the action from this accelerator's own
            // Modifiers and Key.
            var keyboardAccelerator = new KeyboardAccelerator
            {
                Modifiers = keyModifiers,
                Key = key
            };
            keyboardAccelerator.Invoked += Accelerator_Invoked;
            // CleanUpKeyboardAccelerator later unsubscribes the handler from each entry of this
            // collection and then clears it.
            uiElement.KeyboardAccelerators.Add(keyboardAccelerator);
        }

        /// <summary>
        /// Register the accelerators in Page
        /// </summary>
        void RegisterPageAccelerators(UIElement uiElement)
        {
            // This list must stay in step with the switch statements in Accelerator_Invoked: a key
            // not registered here never reaches that handler, and a registered key without a case
            // there falls through to NaviControls.ProcessNaviKey.
            AddPageAccelerator(VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, VirtualKey.S, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.A, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.C, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.X, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.V, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.S, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.Add, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, OemPlusKey, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.Subtract, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, OemMinusKey, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.Number0, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.NumberPad0, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.L, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.R, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Delete, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.N, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.W, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.O, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.S, uiElement);
            // Application, Escape, the arrow keys and plain Enter have no case of their own in
            // Accelerator_Invoked; they reach NaviControls.ProcessNaviKey unless slide sorter mode
            // takes the arrows.
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Application, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Escape, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Left, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Right, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Up, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Down, uiElement);
            AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Enter, uiElement);
            // Ctrl+Shift+Enter is handled in the Ctrl+Shift branch, which enters presenter mode.
            AddPageAccelerator(VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, VirtualKey.Enter, uiElement);
            // Alt+F5; VirtualKeyModifiers.Menu is the Alt modifier.
            AddPageAccelerator(VirtualKeyModifiers.Menu, VirtualKey.F5, uiElement);
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        private VMClmPlayer ViewModel => DataContext as VMClmPlayer;

        #region Window handling

        /// <summary>
        /// Creates and initializes the transparent windows.
        /// </summary>
        void InitTransparentWindows()
        {
            // Each block creates its window only while the field is still null, so calling this
            // again after a later switch to Present mode reuses the existing windows instead of
            // building new ones.
            if (_slideTrayTransparentWindow == null)
            {
                // The slide tray window is tied to ContentGrid, and its Closing event is cancelled
                // so the tray window cannot be closed on its own.
                _slideTrayTransparentWindow = new TransparentWindow(ContentGrid);
                _slideTrayTransparentWindow.AppWindow.Closing += SlideTrayWindow_Closing;

                // Create a grid as main element of the window
                var slideTrayWindow = new Grid()
                {
                    DataContext = ViewModel,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };

                // Three columns: the tray in Auto column 0, an empty star column 1 that takes the
                // remaining width, and the notes tray in Auto column 2, which pushes the two trays
                // to opposite edges.
                slideTrayWindow.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });
                slideTrayWindow.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                slideTrayWindow.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });

                // Hidden placement keeps the registered shortcuts from appearing as accelerator
                // tooltips on the tray.
                var slideTray = new SlideTrayUserControl()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden
                };

                // For accelerators to work in control, the control has to be loaded.
                AddRxDisposable(slideTray);

                // The tray gets its own copy of the page shortcuts so they fire while focus is
                // inside the tray window; all copies share Accelerator_Invoked.
                RegisterPageAccelerators(slideTray);
                // Escape pressed inside the tray is intercepted before the control sees it and
                // forwarded to the navigation controls by SlideTrayPreviewKeyDown.
                slideTray.PreviewKeyDown += SlideTrayPreviewKeyDown;

                slideTrayWindow.Children.Add(slideTray);
                Grid.SetColumn(slideTray, 0);

                var slideNotesTray = new SlideNotesUserControl()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };

                // Both tray controls are put in _rxDisposables, so CleanupRxDisposables disposes
                // them on unload.
                AddRxDisposable(slideNotesTray);

                // Register page accelerators again, because the control needs to be loaded
                RegisterPageAccelerators(slideNotesTray);

                // Shares the tray's Escape handling.
                slideNotesTray.PreviewKeyDown += SlideTrayPreviewKeyDown;

                slideTrayWindow.Children.Add(slideNotesTray);
                Grid.SetColumn(slideNotesTray, 2);

                // Content is assigned before UpdateWindowSettings; every window below uses the
                // same order.
                _slideTrayTransparentWindow.WindowBaseContent = slideTrayWindow;
                _slideTrayTransparentWindow.UpdateWindowSettings();
            }

            if (_moreActionTransparentWindow == null)
            {
                // The more-actions button is tied to MoreActionsPlaceGrid and receives
                // UpdateMouseOverStatus, so hovering it keeps the toolbar from auto-hiding.
                var moreActions = new RoundActionButton();

                // As we unloading the control, __EVERY__ binding on the dependency property has to be removed.
                AddRxDisposable(moreActions);
                // The asset path and the three names are passed as given; for each toolbar button
                // the last name is IsToolbarOpen, and UpdateMouseOverStatus is handed in as the
                // hover callback.
                moreActions.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/MoreActions.png", "MoreActionsCmd", "IsMoreActionsEnabled", "IsToolbarOpen", UpdateMouseOverStatus);
                // Focus landing on the button is handed back to the parent window by
                // TransparentWindow_GotFocus.
                moreActions.GotFocus += TransparentWindow_GotFocus;

                RegisterPageAccelerators(moreActions);

                _moreActionTransparentWindow = new TransparentWindow(MoreActionsPlaceGrid);
                _moreActionTransparentWindow.WindowBaseContent = moreActions;
                _moreActionTransparentWindow.UpdateWindowSettings();
                // Of all these windows, only this one is handed to the view model.
                ViewModel.MoreActionTransparentWindow = _moreActionTransparentWindow;
            }

            if (_nextSlideTransparentWindow == null)
            {
                // Next and previous buttons follow the more-actions pattern, each with its own
                // asset, command name, enabled name and placement grid.
                var nextSlide = new RoundActionButton();
                AddRxDisposable(nextSlide);
                nextSlide.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/NextSlide.png", "NextSlideCmd", "IsNextSlideEnabled", "IsToolbarOpen", UpdateMouseOverStatus);
                nextSlide.GotFocus += TransparentWindow_GotFocus;

                RegisterPageAccelerators(nextSlide);

                _nextSlideTransparentWindow = new TransparentWindow(NextPlaceGrid);
                _nextSlideTransparentWindow.WindowBaseContent = nextSlide;
                _nextSlideTransparentWindow.UpdateWindowSettings();
            }

            if (_prevSlideTransparentWindow == null)
            {
                var previousSlide = new RoundActionButton();
                AddRxDisposable(previousSlide);
                previousSlide.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/PreviousSlide.png", "PreviousSlideCmd", "IsPreviousSlideEnabled", "IsToolbarOpen", UpdateMouseOverStatus);
                previousSlide.GotFocus += TransparentWindow_GotFocus;

                RegisterPageAccelerators(previousSlide);

                _prevSlideTransparentWindow = new TransparentWindow(PreviousPlaceGrid);
                _prevSlideTransparentWindow.WindowBaseContent = previousSlide;
                _prevSlideTransparentWindow.UpdateWindowSettings();
            }

            if (_slideTrayButtonTransparentWindow == null)
            {
                // This button gets no GotFocus handler, unlike the other buttons, so focus on it
                // is not sent back to the parent window.
                var slideTray = new RoundActionButton();
                AddRxDisposable(slideTray);
                slideTray.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/SlideTray.png", "OpenSlideTrayCmd", "IsSlideTrayEnabled", "IsToolbarOpen", UpdateMouseOverStatus);

                RegisterPageAccelerators(slideTray);

                _slideTrayButtonTransparentWindow = new TransparentWindow(ShowSlidesPlaceGrid);
                _slideTrayButtonTransparentWindow.WindowBaseContent = slideTray;
                _slideTrayButtonTransparentWindow.UpdateWindowSettings();
            }

            // Reaction buttons are created after the toolbar buttons on every call, with the same
            // null checks.
            InitReactionButtons();
        }

        /// <summary>
        /// Handle the closing event 
        /// to prevent the window from disappearing
        /// </summary>
        void SlideTrayWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
        {
            // Prevent the window from disappearing
            args.Cancel = true;
        }

        /// <summary>
        /// Initializes the reaction buttons.
        /// </summary>
        void InitReactionButtons()
        {
            // Reaction buttons are marked IsReactionButton, pass an empty string where toolbar
            // buttons pass an enabled-property name, and pass AreToolbarReactionsAvailable in the
            // last position instead of IsToolbarOpen.
            if (_reactionPositiveTransparentWindow == null)
            {
                var approveReaction = new RoundActionButton
                {
                    IsReactionButton = true,
                };

                AddRxDisposable(approveReaction);
                approveReaction.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/crm_ios_icon_reaction_blue.png",
                                            "ReactionPositiveCmd", "", "AreToolbarReactionsAvailable", UpdateMouseOverStatus);
                approveReaction.GotFocus += TransparentWindow_GotFocus;

                RegisterPageAccelerators(approveReaction);

                _reactionPositiveTransparentWindow = new TransparentWindow(ReactionPositivePlaceGrid);
                _reactionPositiveTransparentWindow.WindowBaseContent = approveReaction;
                _reactionPositiveTransparentWindow.UpdateWindowSettings();
            }

            if (_reactionNeutralTransparentWindow == null)
            {
                var neutralReaction = new RoundActionButton
                {
                    IsReactionButton = true,
                };

                AddRxDisposable(neutralReaction);
                neutralReaction.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/crm_ios_icon_reaction_white.png",
                                             "ReactionNeutralCmd", "", "AreToolbarReactionsAvailable", UpdateMouseOverStatus);
                neutralReaction.GotFocus += TransparentWindow_GotFocus;

                RegisterPageAccelerators(neutralReaction);

                _reactionNeutralTransparentWindow = new TransparentWindow(ReactionNeutralPlaceGrid);
                _reactionNeutralTransparentWindow.WindowBaseContent = neutralReaction;
                _reactionNeutralTransparentWindow.UpdateWindowSettings();
            }

            if (_reactionNegativeTransparentWindow == null)
            {
                var rejectReaction = new RoundActionButton
                {
                    IsReactionButton = true,
                };

                AddRxDisposable(rejectReaction);
                rejectReaction.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/crm_ios_icon_reaction_red.png", "ReactionNegativeCmd", "", "AreToolbarReactionsAvailable", UpdateMouseOverStatus);
                rejectReaction.GotFocus += TransparentWindow_GotFocus;

                RegisterPageAccelerators(rejectReaction);

                _reactionNegativeTransparentWindow = new TransparentWindow(ReactionNegativePlaceGrid);
                _reactionNegativeTransparentWindow.WindowBaseContent = rejectReaction;
                _reactionNegativeTransparentWindow.UpdateWindowSettings();
            }
        }

        /// <summary>
        /// event called after page is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        void Page_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (ViewModel != null)
            {
                // WhenAnyValue emits the current value on subscription, so each handler below also
                // runs once right away; for example, if PresentMode is already Present, the
                // transparent windows are built during load.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.PresentMode)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => OnPresentModeChange()));

                // Fires when either CanShowSlideNotes or the bottom bar's AreSlideNotesOpen
                // changes; ObserveOn keeps AdjustSlideNotes on the UI thread, where it sets row
                // heights.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.CanShowSlideNotes, x => x.VMBottomNavBar.AreSlideNotesOpen)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => AdjustSlideNotes()));

                // Each time HasSlideNotes is reported as true, the remembered height goes back to
                // 40, so the notes reopen at the default height rather than the last dragged size.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.HasSlideNotes)
                    .Where(has => has)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => _previousHeightSlideNotes = 40));

                // The content viewer has its own DataContext, kept in step with the view model's
                // VmClmContentViewer whenever that property is replaced.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.VmClmContentViewer)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => ClmContentViewer.DataContext = ViewModel.VmClmContentViewer));

                _eventAggregator.GetEvent<OverlayOpenedEvent>()?.Unsubscribe(() => ShowToolBar(false));

                // An overlay opening hides the toolbar immediately and stops its timer.
                _eventAggregator.GetEvent<OverlayOpenedEvent>()
                    .Subscribe(() => ShowToolBar(false));

                // Pointer moves reported by the view model restart the toolbar timer the same way
                // page pointer moves do.
                ViewModel.WebView2MouseMove += OnWebView2MouseMove;

                // SetAllowClickThrough receives the inverse of IsToolbarOpen, so the button
                // windows take clicks only while the toolbar is open.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.IsToolbarOpen)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(SetToolWindowPassThrough));


                // Opening the slide tray or the navigation notes makes IsToolBarEnabled false, so
                // CheckToolBarState hides the toolbar; it also updates the tray window's
                // click-through flag.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.IsSlideTrayOpen, x => x.IsShowingNaviNotes)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => CheckToolBarState()));

                // Check if the slideshow is disabled in read-only mode.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.PresenterView.AreSlideshowActionsDisabled)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => CheckToolBarState()));

                // The title box style depends on edit mode: StaticWithHover in new or edit mode,
                // Static otherwise.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.IsNewOrEditMode)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => OnPresentationEditModeChanged()));

                // A true FinalizeTitleEditingChanges while the box is editable commits the title
                // as if Enter were pressed, which in edit mode also moves focus back to
                // ContentGrid.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.FinalizeTitleEditingChanges)
                    .Subscribe(finalizeTitleEditingChanges =>
                    {
                        if (finalizeTitleEditingChanges && !TitleTextBox.IsReadOnly)
                        {
                            ChangeTitleMode(isTitleEditable: false, resetFocusOnEnter: true);
                        }
                    }));
                // A true StartTitleEditing switches a read-only box to editable; ChangeTitleMode
                // still refuses outside edit mode.
                AddRxDisposable(ReactiveUI.WhenAnyMixin.WhenAnyValue(ViewModel, x => x.StartTitleEditing)
                    .Subscribe(startTitleEditing =>
                    {
                        if (startTitleEditing && TitleTextBox.IsReadOnly)
                        {
                            ChangeTitleMode(isTitleEditable: true);
                        }
                    }));

                // Focus on Window, because we need to catch key strokes
                XamlRoot.Content.Focus(FocusState.Programmatic);

                // Called after all subscriptions exist, so property changes it makes are seen by
                // the handlers above.
                ViewModel.FinishInitAfterLoaded();

                // TitleTextBox style initialization
                ChangeTitleMode(isTitleEditable: false, resetFocusOnEnter: false);
            }
            else
            {
                // The page cannot work without a VMClmPlayer DataContext, so loading fails at once
                // instead of running on with a null view model.
                throw new Exception("Invalid DataContext.");
            }
        }

        void OnPresentModeChange()
        {
            // Only entering Present builds the windows; leaving Present does not close them, which
            // happens on unload.
            if (ViewModel is { PresentMode: ClmPresentState.Present })
            {
                InitTransparentWindows();
            }
        }

        /// <summary>
        /// Sets the tool window pass through.
        /// </summary>
        /// <param name="isOpen">if set to <c>true</c> [is open].</param>
        void SetToolWindowPassThrough(bool isOpen)
        {
            // Each window may still be null if Present mode was never entered, hence the separate
            // checks.
            if (_moreActionTransparentWindow != null)
            {
                _moreActionTransparentWindow.SetAllowClickThrough(!isOpen);
            }

            if (_prevSlideTransparentWindow != null)
            {
                _prevSlideTransparentWindow.SetAllowClickThrough(!isOpen);
            }

            if (_nextSlideTransparentWindow != null)
            {
                _nextSlideTransparentWindow.SetAllowClickThrough(!isOpen);
            }

            if (_slideTrayButtonTransparentWindow != null)
            {
                _slideTrayButtonTransparentWindow.SetAllowClickThrough(!isOpen);
            }

            if (_reactionPositiveTransparentWindow != null)
            {
                _reactionPositiveTransparentWindow.SetAllowClickThrough(!isOpen);
            }

            if (_reactionNeutralTransparentWindow != null)
            {
                _reactionNeutralTransparentWindow.SetAllowClickThrough(!isOpen);
            }

            if (_reactionNegativeTransparentWindow != null)
            {
                _reactionNegativeTransparentWindow.SetAllowClickThrough(!isOpen);
            }
        }

        /// <summary>
        /// Removes all event listens.
        /// </summary>
        void CleanUp()
        {
            // Runs once from Page_Unloaded. CleanupRxDisposables leaves _rxDisposables null, so
            // nothing may add to it afterwards; CleanUpEvents reads ViewModel and needs the
            // DataContext still in place.
            CleanUpTransparentWindows();
            CleanUpTimers();
            CleanupRxDisposables();
            CleanUpEvents();
        }

        /// <summary>
        /// Clean up transparent windows
        /// </summary>
        public void CleanUpTransparentWindows()
        {
            // Strips the shortcut set from each window's content. The as-cast yields null for
            // content that is not a UserControl, and CleanUpKeyboardAccelerator then returns
            // early.
            CleanUpKeyboardAccelerator((_slideTrayTransparentWindow?.WindowBaseContent as UserControl));
            CleanUpKeyboardAccelerator((_moreActionTransparentWindow?.WindowBaseContent as UserControl));
            CleanUpKeyboardAccelerator((_nextSlideTransparentWindow?.WindowBaseContent as UserControl));
            CleanUpKeyboardAccelerator((_prevSlideTransparentWindow?.WindowBaseContent as UserControl));
            CleanUpKeyboardAccelerator((_slideTrayButtonTransparentWindow?.WindowBaseContent as UserControl));
            CleanUpKeyboardAccelerator((_reactionPositiveTransparentWindow?.WindowBaseContent as UserControl));
            CleanUpKeyboardAccelerator((_reactionNeutralTransparentWindow?.WindowBaseContent as UserControl));
            CleanUpKeyboardAccelerator((_reactionNegativeTransparentWindow?.WindowBaseContent as UserControl));

            // GotFocus handlers are removed from the same content elements that received them in
            // InitTransparentWindows and InitReactionButtons.
            var moreActionsButton = (_moreActionTransparentWindow?.WindowBaseContent as UIElement);
            if (moreActionsButton != null)
            {
                moreActionsButton.GotFocus -= TransparentWindow_GotFocus;
            }

            var nextSlideButton = (_nextSlideTransparentWindow?.WindowBaseContent as UIElement);
            if (nextSlideButton != null)
            {
                nextSlideButton.GotFocus -= TransparentWindow_GotFocus;
            }

            var prevSlideButton = (_prevSlideTransparentWindow?.WindowBaseContent as UIElement);
            if (prevSlideButton != null)
            {
                prevSlideButton.GotFocus -= TransparentWindow_GotFocus;
            }

            var slideTrayBtn = (_slideTrayTransparentWindow?.WindowBaseContent as UIElement);
            if (slideTrayBtn != null)
            {
                slideTrayBtn.PreviewKeyDown -= SlideTrayPreviewKeyDown;
            }


            var reactionOkButton = (_reactionPositiveTransparentWindow?.WindowBaseContent as UIElement);
            if (reactionOkButton != null)
            {
                reactionOkButton.GotFocus -= TransparentWindow_GotFocus;
            }

            var reactionNeutralButton = (_reactionNeutralTransparentWindow?.WindowBaseContent as UIElement);
            if (reactionNeutralButton != null)
            {
                reactionNeutralButton.GotFocus -= TransparentWindow_GotFocus;
            }

            var reactionRejectButton = (_reactionNegativeTransparentWindow?.WindowBaseContent as UIElement);
            if (reactionRejectButton != null)
            {
                reactionRejectButton.GotFocus -= TransparentWindow_GotFocus;
            }

            // The Closing handler is detached before the windows are closed.
            AppWindow appWindow = _slideTrayTransparentWindow?.AppWindow;
            if (appWindow != null)
            {
                appWindow.Closing -= SlideTrayWindow_Closing;
            }

            // All eight windows get OnTransparentWindowClose first, and only then are all eight
            // closed.
            _slideTrayTransparentWindow?.OnTransparentWindowClose();
            _moreActionTransparentWindow?.OnTransparentWindowClose();
            _prevSlideTransparentWindow?.OnTransparentWindowClose();
            _nextSlideTransparentWindow?.OnTransparentWindowClose();
            _slideTrayButtonTransparentWindow?.OnTransparentWindowClose();
            _reactionPositiveTransparentWindow?.OnTransparentWindowClose();
            _reactionNeutralTransparentWindow?.OnTransparentWindowClose();
            _reactionNegativeTransparentWindow?.OnTransparentWindowClose();

            _slideTrayTransparentWindow?.Close();
            _moreActionTransparentWindow?.Close();
            _prevSlideTransparentWindow?.Close();
            _nextSlideTransparentWindow?.Close();
            _slideTrayButtonTransparentWindow?.Close();
            _reactionPositiveTransparentWindow?.Close();
            _reactionNeutralTransparentWindow?.Close();
            _reactionNegativeTransparentWindow?.Close();
        }

        void CleanUpEvents()
        {
            _eventAggregator.GetEvent<OverlayOpenedEvent>().Unsubscribe(() => ShowToolBar(false));

            // Detaches the handler added in Page_Loaded; this dereferences ViewModel, so the
            // DataContext must not be cleared before unload.
            ViewModel.WebView2MouseMove -= OnWebView2MouseMove;

            // In C#, removing a delegate that was never attached has no effect, so these lines run
            // even if a handler was not wired.
            Loaded -= Page_Loaded;
            PointerMoved -= Page_MouseMove;
            Unloaded -= Page_Unloaded;
            mainContentGrid.SizeChanged -= MainContentGrid_SizeChanged;
            // Finally removes the page's own shortcut set registered in the constructor.
            CleanUpKeyboardAccelerator(this);
        }

        void CleanUpKeyboardAccelerator(UIElement uiElement)
        {
            // Accepts null so callers can pass the result of an as-cast directly.
            if (uiElement == null)
            {
                return;
            }

            // Remove the event handler from all accelerators
            foreach (var keyboardAccelerator in uiElement.KeyboardAccelerators)
            {
                keyboardAccelerator.Invoked -= Accelerator_Invoked;
            }

            // Unsubscribing before clearing drops the references from each accelerator back to
            // this page.
            uiElement.KeyboardAccelerators.Clear();
        }

        void MainContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Width-only resizes leave the notes row limit unchanged.
                if (e.PreviousSize.Height == e.NewSize.Height)
                {
                    // No change -> bye bye
                    return;
                }

                // The converter gets a default height of 40 and a share of 0.75; its result for
                // the grid's actual height is unboxed as double and becomes the notes row
                // MaxHeight.
                var converter = new SlideNotesMaxHeightConverter
                {
                    DefaultHeight = 40,
                    MaxHeightPercentage = 0.75
                };
                var newHeight = converter.Convert(mainContentGrid.ActualHeight, null!, null!, null);
                rowSlideNotes.MaxHeight = (double)newHeight;
            }
            catch
            {
                // Any failure, including a result that is not a double, sets the row limit to zero
                // instead of keeping a stale one.
                rowSlideNotes.MaxHeight = 0d;
            }
        }

        /// <summary>
        /// event called when the mouse moves over the web view controll
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnWebView2MouseMove(object sender, RoutedEventArgs e)
        {
            // Web view pointer moves count as activity, the same as page pointer moves.
            CheckToolBarState();
        }

        /// <summary>
        /// event called when the page is unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        void Page_Unloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            CleanUp();
        }

        /// <summary>
        /// event called when the mouse moves on the page area
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="pointerRoutedEventArgs"></param>
        void Page_MouseMove(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            // Every pointer move restarts the three-second hide countdown while the toolbar is
            // enabled.
            CheckToolBarState();
        }

        /// <summary>
        /// Updates the view model to know if the user is on the toolbar or not  
        /// </summary>
        /// <param name="isMouseOver">bool that tells if the mouse is over the toolbar</param>
        void UpdateMouseOverStatus(bool isMouseOver)
        {
            if (ViewModel == null)
            {
                // the page has not been loaded yet !
                return;
            }

            // While true, CanHideToolBar is false, so an elapsed timer stops itself instead of
            // hiding the toolbar.
            ViewModel.IsMouseOverToolBar = isMouseOver;
        }

        /// <summary>
        /// Handles the visual states of slide notes when changing slides or toggling open/close states
        /// </summary>
        void AdjustSlideNotes()
        {
            try
            {
                // Closing path: the current height is kept only if above 10, so a row that is
                // already collapsed does not overwrite a good height. Example: a row of 180 saves
                // 180; a row of 0 saves 40.
                if (!ViewModel.CanShowSlideNotes 
                    || !ViewModel.VMBottomNavBar.AreSlideNotesOpen)
                {
                    // Save the proper last slide note open height again 
                    _previousHeightSlideNotes = rowSlideNotes.Height.Value > 10 ? rowSlideNotes.Height.Value : 40;

                    // The splitter row and the notes row both go to zero, hiding the splitter
                    // along with the notes.
                    rowGridSplitter.Height = new GridLength(0);
                    rowSlideNotes.Height = new GridLength(0);
                }
                else if (ViewModel.CanShowSlideNotes
                    && ViewModel.VMBottomNavBar.AreSlideNotesOpen)
                {
                    // Opening path: a 4-pixel splitter row plus the remembered height, e.g. 180
                    // from the example above, or 40 by default.
                    rowGridSplitter.Height = new GridLength(4);
                    rowSlideNotes.Height = new GridLength(_previousHeightSlideNotes);
                }
            }
            catch (Exception exception)
            {
                // On any failure both rows are collapsed and the error is logged, so the notes
                // area ends up hidden rather than half-sized.
                _previousHeightSlideNotes = rowSlideNotes.Height.Value;
                rowGridSplitter.Height = new GridLength(0);
                rowSlideNotes.Height = new GridLength(0);

                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        /// <summary>
        /// Determines whether the object is a text input control (<see cref="TextBox"/> or <see cref="ComboBox"/>).
        /// </summary>
        /// <param name="element">The XAML element to check.</param>
        /// <returns><c>true</c> if XAML element is a text input control, otherwise <c>false</c>.</returns>
        bool IsTextInputControl(object element)
        {
            // Accelerator_Invoked uses this to leave every shortcut to the focused control, so
            // Ctrl+C inside the title box copies text instead of slides.
            return element is TextBox || element is ComboBox;
        }

        /// <summary>
        /// Handles the Invoked event of the Accelerator control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="KeyboardAcceleratorInvokedEventArgs"/> instance containing the event data.</param>
        void Accelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // While a full-screen popup is open no shortcut is processed at all, not even
            // navigation keys, and Handled stays false.
            if(ViewModel.IsFullScreenPopupOpen)
            {
                return;
            }

            // When the user is using a text input-field, then don't handle global shortcuts.
            // Problems occur with text-formatting shortcuts CTRL+C and CTRL+V.
            object focusedElement = FocusManager.GetFocusedElement(XamlRoot);
            if (IsTextInputControl(focusedElement))
            {
                return;
            }

            try
            {
                // Modifiers come from the accelerator that fired, not from the live keyboard
                // state, so each accelerator maps to exactly one branch below.
                var modifiers = args.KeyboardAccelerator.Modifiers;
                bool isCtrlPressed = ((modifiers & VirtualKeyModifiers.Control) == VirtualKeyModifiers.Control);
                // Shift counts only together with Ctrl. Example: Ctrl+Shift+S has Control|Shift,
                // sets both flags and duplicates the presentation; Ctrl+S has only Control and
                // falls to the second branch.
                bool isShiftPressed = isCtrlPressed && (((modifiers & VirtualKeyModifiers.Shift) == VirtualKeyModifiers.Shift));
                bool isAltPressed = ((modifiers & VirtualKeyModifiers.Menu) == VirtualKeyModifiers.Menu);

                // Ctrl+Shift
                if (isShiftPressed)
                {
                    switch (args.KeyboardAccelerator.Key)
                    {
                        case VirtualKey.Enter: // entering presenter mode
                            // Media-editing shortcuts are skipped when IsMediaUnavailable, but are
                            // still marked handled so the key is consumed.
                            if (!ViewModel.IsMediaUnavailable)
                            {
                                ViewModel.VMBottomNavBar.PresentModeCmd.Execute(null);
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.S:
                            if (!ViewModel.IsMediaUnavailable)
                            {
                                ViewModel.DuplicatePresentationCommand.Execute(null);
                            }
                            args.Handled = true;
                            break;
                    }
                }
                // Ctrl
                else if (isCtrlPressed)
                {
                    switch (args.KeyboardAccelerator.Key)
                    {
                        case VirtualKey.A:
                            if (!ViewModel.IsMediaUnavailable)
                            {
                                ViewModel.SelectAllSlides();
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.C:
                            if (!ViewModel.IsMediaUnavailable)
                            {
                                ViewModel.CopySlides();
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.X:
                            if (!ViewModel.IsMediaUnavailable)
                            {
                                ViewModel.CutSlides();
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.V:
                            if (!ViewModel.IsMediaUnavailable)
                            {
                                ViewModel.PasteSlides();
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.S:
                            // Ctrl+S depends on mode: in Present it opens the slide tray, or
                            // reactivates the parent window if the tray is already open; in any
                            // other mode it saves the presentation.
                            if (ViewModel.PresentMode == ClmPresentState.Present) // opening/focusing slide tray in client mode
                            {
                                if (ViewModel.IsSlideTrayEnabled)
                                {
                                    if (!ViewModel.IsSlideTrayOpen)
                                    {
                                        ViewModel.OpenSlideTrayCmd.Execute(null);
                                    }
                                    else
                                    {
                                        // This is done to always make slide tray accessible via keyboard, but if the thumbnails are focused the focus will
                                        // be set by the thumbs handler itself.
                                        ViewModel.ParentWindow.Activate();
                                    }
                                }
                            }
                            else
                            {
                                if (!ViewModel.IsMediaUnavailable)
                                {
                                    ViewModel.SavePresentationCommand.Execute(null);
                                }
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.Add:
                        case OemPlusKey:
                            // Zoom and rotate shortcuts do nothing when no content viewer view
                            // model is set, yet still consume the key.
                            var zoomIn = ViewModel.VmClmContentViewer;
                            if (zoomIn != null)
                            {
                                zoomIn.SlideZoomIn(ZoomAction.ZoomIn);
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.Subtract:
                        case OemMinusKey:
                            var zoomOut = ViewModel.VmClmContentViewer;
                            if (zoomOut != null)
                            {
                                zoomOut.SlideZoomIn(ZoomAction.ZoomOut);
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.Number0:
                        case VirtualKey.NumberPad0:
                            var zoomReset = ViewModel.VmClmContentViewer;
                            if (zoomReset != null)
                            {
                                zoomReset.SlideZoomIn(ZoomAction.Reset);
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.L:
                            var slideRotateLeft = ViewModel.VmClmContentViewer;
                            if (slideRotateLeft != null)
                            {
                                slideRotateLeft.SlideRotate(RotateAction.Left);
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.R:
                            var slideRotateRight = ViewModel.VmClmContentViewer;
                            if (slideRotateRight != null)
                            {
                                slideRotateRight.SlideRotate(RotateAction.Right);
                            }
                            args.Handled = true;
                            break;

                        case VirtualKey.N:
                            // New, close and open-library commands run regardless of
                            // IsMediaUnavailable.
                            ViewModel.NewPresentationCommand.Execute(null);
                            args.Handled = true;
                            break;

                        case VirtualKey.W:
                            ViewModel.CloseButtonCommand.Execute(null);
                            args.Handled = true;
                            break;

                        case VirtualKey.O:
                            ViewModel.ShowMediaLibraryCommand.Execute(null);
                            args.Handled = true;
                            break;
                    }
                }
                // Alt
                else if (isAltPressed)
                {
                    switch (args.KeyboardAccelerator.Key)
                    {
                        case VirtualKey.F5:
                            // Alt+F5 is consumed only when presenter view is possible; otherwise
                            // Handled stays false and the key goes on to the navigation controls
                            // below.
                            if (ViewModel.VMBottomNavBar.CanPresenterView)
                            {
                                ViewModel.VMBottomNavBar.PresenterViewCmd.Execute(null);
                                args.Handled = true;
                            }
                            break;

                    }
                }
                // No ModifierKey
                else
                {
                    // Delete is the only unmodified key with a case; Enter, Escape, the arrows and
                    // Application fall through unhandled.
                    switch (args.KeyboardAccelerator.Key)
                    {
                        case VirtualKey.Delete: // Delete selected slides
                            if (!ViewModel.IsMediaUnavailable)
                            {
                                ViewModel.DeleteSlides();
                            }
                            args.Handled = true;
                            break;
                    }
                }

                // Handle special navigation keys only when nothing else is selected (prevent to breaking slide sorter with shortcuts)
                if (!args.Handled)
                {
                    // Prevent arrow keys to interfere with slide sorter
                    if (ViewModel.IsSlideSorterMode &&
                        args.KeyboardAccelerator.Modifiers == VirtualKeyModifiers.None &&
                        (args.KeyboardAccelerator.Key == VirtualKey.Left ||
                         args.KeyboardAccelerator.Key == VirtualKey.Right ||
                         args.KeyboardAccelerator.Key == VirtualKey.Up ||
                         args.KeyboardAccelerator.Key == VirtualKey.Down))
                    {
                        // In slide sorter mode, plain arrow keys are marked handled without any
                        // action and never reach ProcessNaviKey.
                        args.Handled = true;
                    }
                    else if (ViewModel.NaviControls.ProcessNaviKey(args.KeyboardAccelerator.Key, args.KeyboardAccelerator.Modifiers))
                    {
                        // Handled only if ProcessNaviKey reports that it used the key.
                        args.Handled = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception from a command is logged and swallowed, so a failing shortcut
                // never escapes the accelerator event.
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        /// <summary>
        /// Call Activate() when a transparent window has got the focus
        /// to get back to focus to the right main window
        /// </summary>
        void TransparentWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            // When I'm in SlideTray, I want to keep the focus
            if (ViewModel != null && !(ViewModel.IsSlideTrayOpen))
            {
                // Focus goes back to the parent window only when neither the slide tray nor the
                // navigation notes are showing; in those states the focused window keeps focus.
                if (!ViewModel.IsShowingNaviNotes)
                {
                    // Set the focus to the right Window
                    if (ViewModel?.ParentWindow != null)
                    {
                        ViewModel.ParentWindow.Activate();
                    }
                }
            }
        }

        void SlideTrayPreviewKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Only Escape is intercepted, and every other key reaches the tray controls normally;
            // the modifiers are passed as None whatever was held.
            if (e.Key == VirtualKey.Escape)
            {
                ViewModel.NaviControls.ProcessNaviKey(e.Key, VirtualKeyModifiers.None);
                e.Handled = true;
            }
        }


        /// <summary>
        /// Checks, if the toolbar can be shown/hidden. If it's allowed, then the toolbar gets shown
        /// for a specific amount of time and hidden afterwards.
        /// </summary>
        public void CheckToolBarState()
        {
            // Set pass-through in presenter mode to prevent the slide tray window from getting the focus.
            if (_slideTrayTransparentWindow != null)
            {
                // The tray window takes clicks only while the tray or the navigation notes are
                // open; this runs before the enabled check, so it is updated even when the toolbar
                // is hidden.
                _slideTrayTransparentWindow.SetAllowClickThrough(!ViewModel.IsSlideTrayOpen && !ViewModel.IsShowingNaviNotes);
            }

            if (!IsToolBarEnabled)
            {
                // With the toolbar disabled it is hidden, ShowToolBar stops the timer, and no
                // countdown starts.
                ShowToolBar(false);
                return;
            }

            if (_toolBarTimer == null)
            {
                // AutoReset is left at its default of true, so the timer keeps firing every 3 s
                // until something stops it.
                _toolBarTimer = new Timer(3000);
                _toolBarTimer.Elapsed += OnTimerElapsedUI;
            }

            if (_istoolBarTimerRunning)
            {
                // A running countdown is stopped first so that Start below begins a fresh 3 s
                // interval. Example: moves at 0 s and 2 s hide the toolbar at 5 s, not at 3 s.
                _toolBarTimer.Stop();
                _istoolBarTimerRunning = false;
            }

            if (!_istoolBarTimerRunning)
            {
                _istoolBarTimerRunning = true;
                _toolBarTimer.Interval = 3000;
                _toolBarTimer.Start();
            }

            // Shown after the timer is armed; ShowToolBar checks IsToolBarEnabled again.
            ShowToolBar(true);
        }

        /// <summary>
        /// Called when [timer elapsed ui].
        /// It invokes an internal method on the UI thread/ Dispatcher
        /// </summary>
        private void OnTimerElapsedUI(object sender, ElapsedEventArgs e)
        {
            // Elapsed arrives on a thread-pool thread; the real work runs through DispatcherHelper
            // on the UI thread because it writes view-model properties.
            DispatcherHelper.CheckBeginInvokeOnUiAsync(OnTimerElapsed);
        }

        /// <summary>
        /// Called when [timer elapsed].
        /// </summary>
        void OnTimerElapsed()
        {
            // If the pointer is over a toolbar button, the toolbar stays open and the timer stops;
            // the next CheckToolBarState call starts it again.
            if (CanHideToolBar)
            {
                ShowToolBar(false);
            }
            else
            {
                _toolBarTimer?.Stop();
                _istoolBarTimerRunning = false;
            }
        }

        /// <summary>
        /// Cleans up timer setup
        /// </summary>
        void CleanUpTimers()
        {
            if (_toolBarTimer != null)
            {
                // The handler is removed before disposal, and the field is nulled so a later
                // CheckToolBarState would build a new timer.
                _toolBarTimer.Elapsed -= OnTimerElapsedUI;
                _toolBarTimer.Dispose();
            }
            _toolBarTimer = null;
        }

        /// <summary>
        /// Shows or hides the toolbar
        /// </summary>
        /// <param name="isShow">bool tells if the toolbar should be shown</param>
        void ShowToolBar(bool isShow)
        {
            if (ViewModel == null)
            {
                return;
            }

            // Showing also requires IsToolBarEnabled; any request that fails it takes the hide
            // path, which also stops the timer.
            if (isShow && IsToolBarEnabled)
            {
                // Opening only sets IsToolbarOpen; CheckToolBarState manages the timer.
                ViewModel.IsToolbarOpen = true;
            }
            else
            {
                _toolBarTimer?.Stop();

                _istoolBarTimerRunning = false;
                // Through the Page_Loaded subscription on IsToolbarOpen, this makes the button
                // windows click-through.
                ViewModel.IsToolbarOpen = false;
            }
        }

        /// <summary>
        /// Determines whether this instance can hide toolbar.
        /// </summary>
        /// <returns></returns>
        bool CanHideToolBar => !ViewModel.IsMouseOverToolBar;

        /// <summary>
        /// Determines whether toolbar control is enabled.
        /// </summary>
        /// <returns></returns>
        bool IsToolBarEnabled => ViewModel != null
                        && ViewModel.ParentWindow != null
                        && ViewModel.PresentMode == ClmPresentState.Present
                        && !ViewModel.PresenterView.AreSlideshowActionsDisabled
                        && !ViewModel.IsMediaUnavailable
                        && !ViewModel.IsSlideTrayOpen
                        && !ViewModel.IsShowingNaviNotes
                        && !ViewModel.IsToolbarDisabled
                        && !ViewModel.IsOverlayOpen;

        /// <summary>
        /// Decides whether the title box may become editable and whether the title is sent to the
        /// view model.
        /// </summary>
        public bool IsPresentationEditMode => ViewModel != null && ViewModel.IsNewOrEditMode;

        #endregion Window handling

        /// <summary>
        /// Tracks an <see cref="IDisposable"/> so it can be disposed on teardown.
        /// </summary>
        protected void AddRxDisposable(IDisposable disposable)
        {
            // Must not be called after CleanupRxDisposables, which sets the list to null.
            _rxDisposables.Add(disposable);
        }

        /// <summary>
        /// Disposes every item that was tracked via <see cref="AddRxDisposable"/>.
        /// </summary>
        protected void CleanupRxDisposables()
        {
            // Items are disposed in the order they were added, subscriptions and the controls from
            // InitTransparentWindows alike.
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
                x = null!;
            });
            _rxDisposables.Clear();
            _rxDisposables = null!;
        }

        private void TitleTextBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Enter commits the title and, in edit mode, moves focus back to ContentGrid.
            if (e.Key == VirtualKey.Enter)
            {
                ChangeTitleMode(isTitleEditable: false, resetFocusOnEnter: true);
            }

            // Every key is marked handled, not just Enter, so key presses in the title box stop
            // here instead of bubbling to parent elements.
            e.Handled = true;
        }

        private void TitleTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ignore this event when the current page is invisible
            if (TitleTextBox.Visibility == Visibility.Collapsed)
            {
                return;
            }

            // Losing focus while the context or selection flyout is open keeps the box editable.
            if (TitleTextBox.ContextFlyout?.IsOpen == true || TitleTextBox.SelectionFlyout?.IsOpen == true)
            {
                return;
            }

            // Otherwise losing focus commits the title the same way Enter does, but without moving
            // focus.
            ChangeTitleMode(isTitleEditable: false);
        }

        /// <summary>
        /// Static is read-only and not hit-testable, StaticWithHover is read-only but clickable,
        /// and Editable uses the application's DefaultTextBoxStyle.
        /// </summary>
        private enum TitleBoxEditableStates
        {
            Static,
            StaticWithHover,
            Editable
        }

        private void SetTitleBoxState(TitleBoxEditableStates state)
        {
            try
            {
                switch (state)
                {
                    case TitleBoxEditableStates.Static:
                        // The two static styles come from the page's resources, the editable one
                        // from application resources.
                        TitleTextBox.Style = Resources["TextBlockLikeTextBoxStyle"] as Style;
                        TitleTextBox.IsReadOnly = true;
                        TitleTextBox.IsHitTestVisible = false;
                        break;

                    case TitleBoxEditableStates.StaticWithHover:
                        TitleTextBox.Style = Resources["TextBlockLikeWithHoverTextBoxStyle"] as Style;
                        TitleTextBox.IsReadOnly = true;
                        TitleTextBox.IsHitTestVisible = true;
                        break;

                    case TitleBoxEditableStates.Editable:
                        TitleTextBox.Style = Microsoft.UI.Xaml.Application.Current.Resources["DefaultTextBoxStyle"] as Style;
                        TitleTextBox.IsReadOnly = false;
                        TitleTextBox.IsHitTestVisible = true;
                        break;
                }
            }
            finally
            {
                // Runs in finally so IsTitleEditingInProgress matches IsReadOnly even if a style
                // lookup throws; the exception still propagates.
                if (ViewModel != null)
                {
                    ViewModel.IsTitleEditingInProgress = !TitleTextBox.IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Is triggered by presenter when state of presentation changes.
        /// </summary>
        private void OnPresentationEditModeChanged()
        {
            SetTitleNonEditableState();
        }

        private void SetTitleNonEditableState()
        {
            // Example: in edit mode the read-only box shows hover styling and accepts clicks,
            // whose GotFocus makes it editable; outside edit mode it ignores clicks.
            SetTitleBoxState(IsPresentationEditMode ? TitleBoxEditableStates.StaticWithHover : TitleBoxEditableStates.Static);
        }

        private void ChangeTitleMode(bool isTitleEditable, bool resetFocusOnEnter = false)
        {
            if (isTitleEditable)
            {
                // Outside new or edit mode the request is ignored and the box stays read-only.
                if (!IsPresentationEditMode) { return; }

                SetTitleBoxState(TitleBoxEditableStates.Editable);

                // Focus follows the state change, so the box is already writable when it takes the
                // caret.
                TitleTextBox.Focus(FocusState.Programmatic);
            }
            else
            {
                // Reset title to old name if empty
                if (string.IsNullOrWhiteSpace(TitleTextBox.Text))
                {
                    // Example: clearing the title to spaces and pressing Enter restores Pres.Name,
                    // and that unchanged name is then passed to UpdatePresentationName.
                    TitleTextBox.Text = ViewModel.Pres.Name;
                }

                SetTitleNonEditableState();

                if (IsPresentationEditMode)
                {
                    // Only edit mode forwards the text to the view model; in view mode the box
                    // just returns to Static.
                    ViewModel.UpdatePresentationName(TitleTextBox.Text);

                    if (resetFocusOnEnter)
                    {
                        // Focus moves to ContentGrid through ParentWindow.ForceOnUILow; nothing
                        // happens when ParentWindow is null.
                        ViewModel.ParentWindow?.ForceOnUILow(() => ContentGrid.Focus(FocusState.Programmatic));
                    }
                }
            }
        }

        private void TitleTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Any focus on the box tries to start editing; ChangeTitleMode drops the request
            // outside edit mode.
            ChangeTitleMode(isTitleEditable: true);
        }

        /// <summary>
        /// Focuses thumbnails from slide notes replace content
        /// </summary>
        public void FocusSlides()
        {
            // Does nothing when ThumbnailPane is null.
            ThumbnailPane?.FocusThumbnails();
        }
    }
}
