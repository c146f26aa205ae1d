/*
 * Hosts a remote presentation player page. On navigation it takes its view model from the
 * navigation parameter. On load it builds five transparent overlay windows (a slide tray and four
 * round action buttons) bound to that view model, and gives the page and each overlay's content
 * the same keyboard accelerators, all routed to one handler. That handler maps shortcuts to
 * view-model commands and passes anything unmatched to slide navigation. Reactive subscriptions on
 * view-model properties drive the slide-notes row heights, toolbar click-through, and the
 * connectivity border and notification bars, while pointer, focus and key activity reset the view
 * model's inactivity timer. On unload, CleanUp tears down the windows, subscriptions and handlers,
 * then calls the view model's own CleanUp.
 */
using ClmPlayer.View.Converter;
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using Tortenex.CrmDesktop.Controls;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.Common.Utils;
using MelneDor.Common.Wrappers;
using Windows.UI;
using Windows.System;

namespace ClmPlayer.View.Controls;

[SuppressMessage("StyleCop",
    "SA1600:Elements should be documented",
    Justification = "Controls in Generated.xaml.cs won't be commented.")]
public sealed partial class RemoteClmPlayerPage: Page
{
    /// <summary>
    /// Kept in a field so the exact delegate passed to AddHandler can later be given to
    /// RemoveHandler in CleanUpEvents.
    /// </summary>
    private PointerEventHandler _pointerEventHandler;
    /// <summary>
    /// The five overlay windows are created only when their field is still null in Page_Loaded, so
    /// a repeated Loaded event does not build duplicates; CleanUpTransparentWindows closes them.
    /// </summary>
    private TransparentWindow _slideTrayTransparentWindow;
    private TransparentWindow _moreActionTransparentWindow;
    private TransparentWindow _nextSlideTransparentWindow;
    private TransparentWindow _prevSlideTransparentWindow;
    private TransparentWindow _slideTrayButtonTransparentWindow;
    /// <summary>
    /// Pixel heights used by AdjustSlideNotes; the splitter height doubles as the marker of whether
    /// the notes area is currently shown (4) or hidden (0).
    /// </summary>
    private const double DEFAULT_HEIGHT_SLIDE_NOTES = 40;
    private const double DEFAULT_HEIGHT_GRID_SPLITTER = 4;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// -1 means no notes height has been saved yet; AdjustSlideNotes only restores a saved height
    /// when this is above -1.
    /// </summary>
    private double _previousHeightSlideNotes = -1;
    /// <summary>
    /// Holds both Rx subscriptions and the overlay controls themselves, all disposed together by
    /// CleanupRxDisposables.
    /// </summary>
    private List<IDisposable> _rxDisposables = new List<IDisposable>();

    public RemoteClmPlayerPage()
    {
        this.InitializeComponent();
        _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        RegisterPageAccelerators(this);

        _pointerEventHandler = PropertyTextBox_PointerPressed;
        // Passing true for handledEventsToo makes the handler run even when the text box marks
        // PointerPressed as handled itself, which a plain PointerPressed subscription would miss.
        PropertyTextBox.AddHandler(UIElement.PointerPressedEvent, _pointerEventHandler, true);
    }

    // PointerPressed event handler
    private void PropertyTextBox_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Only a mouse press with the left button opens the labels window; touch, pen and other
        // mouse buttons are ignored.
        if (e.Pointer.PointerDeviceType == Microsoft.UI.Input.PointerDeviceType.Mouse &&
            e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            ViewModel?.ShowAddLabelsWindowCommand.Execute(null);
        }
    }

    private void AddPageAccelerator(
        VirtualKeyModifiers keyModifiers,
        VirtualKey key,
        UIElement uiElement)
    {
        var keyboardAccelerator = new KeyboardAccelerator
        {
            Modifiers = keyModifiers,
            Key = key
        };
        // Every accelerator shares Accelerator_Invoked, which tells them apart by the Key and
        // Modifiers of the invoked accelerator.
        keyboardAccelerator.Invoked += Accelerator_Invoked;
        uiElement.KeyboardAccelerators.Add(keyboardAccelerator);
    }

    /// <summary>
    /// Called for the page and for each overlay's content, because the overlays live in their own
    /// windows and need their own accelerator set; each call adds new accelerators, so
    /// CleanUpKeyboardAccelerator has to remove them per element.
    /// </summary>
    private void RegisterPageAccelerators(UIElement uiElement)
    {
        // Set Duplicate.
        AddPageAccelerator(VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, VirtualKey.S, uiElement);
        // Select All.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.A, uiElement);
        // Copy.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.C, uiElement);
        // Cut.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.X, uiElement);
        // Paste.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.V, uiElement);
        // Rename Presentation.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.S, uiElement);

        // Zoom-in.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.Add, uiElement);
        // Accelerator_Invoked has no branch of its own for the zoom keys, so they, like every
        // other unmatched key, reach NaviControls.ProcessNaviKey.
        AddPageAccelerator(VirtualKeyModifiers.Control, (VirtualKey)187, uiElement);
        // Zoom-out.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.Subtract, uiElement);
        AddPageAccelerator(VirtualKeyModifiers.Control, (VirtualKey)189, uiElement);
        // Reset Zoom.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.Number0, uiElement);
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.NumberPad0, uiElement);
        // Left Slide Rotate.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.L, uiElement);
        // Right Slide Rotate.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.R, uiElement);
        // Delete Slides.
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Delete, uiElement);
        // Create New Presentation.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.N, uiElement);
        // Go to Presentation Sheet.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.W, uiElement);
        // Show Media Library View.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.O, uiElement);
        // Save Presentation.
        AddPageAccelerator(VirtualKeyModifiers.Control, VirtualKey.S, uiElement);
        // Context Menu Popup
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Application, uiElement);
        // Close Side Panel
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Escape, uiElement);

        // Navigation when WebView2 doesn't have focus (e.g. after a NaviControl is clicked)
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Left, uiElement);
        // Arrow, page and Enter keys are not matched by any command branch in Accelerator_Invoked
        // and are handled only through ProcessNaviKey.
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Right, uiElement);
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Up, uiElement);
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.PageUp, uiElement);
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Down, uiElement);
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.PageDown, uiElement);
        AddPageAccelerator(VirtualKeyModifiers.None, VirtualKey.Enter, uiElement);
        // Highlight / Pen
        AddPageAccelerator(VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, VirtualKey.Enter, uiElement);
    }

    private ViewModel.VMRemoteClmPlayer ViewModel
    {
        // Yields null whenever DataContext is not a VMRemoteClmPlayer, which is why most handlers
        // guard against a null view model.
        get { return DataContext as ViewModel.VMRemoteClmPlayer; }
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The navigation parameter becomes the DataContext; if it is not a VMRemoteClmPlayer,
        // Page_Loaded later throws.
        DataContext = e.Parameter;
        if (ViewModel != null)
        {
            ViewModel.RemoteClmPlayerPage = this;
        }
    }

    private void Page_Loaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (ViewModel != null)
        {
            if (_slideTrayTransparentWindow == null)
            {
                _slideTrayTransparentWindow = new TransparentWindow(ContentGrid);
                var slideTray = new RemoteClmSlideTrayUserControl();
                // Hidden placement suppresses the accelerator key tips on the tray, whose
                // accelerators are added just below.
                slideTray.KeyboardAcceleratorPlacementMode = Microsoft.UI.Xaml.Input.KeyboardAcceleratorPlacementMode.Hidden;
                AddRxDisposable(slideTray);
                slideTray.DataContext = ViewModel;
                RegisterPageAccelerators(slideTray);
                slideTray.PreviewKeyDown += SlideTrayPreviewKeyDown;
                _slideTrayTransparentWindow.WindowBaseContent = slideTray;
                // 244 device-independent units converted to physical pixels for the window; for
                // example, a rasterization scale of 1.5 gives 366.
                _slideTrayTransparentWindow.FixedWidth = (int)(244 * XamlRoot.RasterizationScale);
                _slideTrayTransparentWindow.UpdateWindowSettings();
            }

            if (_moreActionTransparentWindow == null)
            {
                var actionButtom = new RoundActionButton();
                AddRxDisposable(actionButtom);
                // Init receives the view model plus the names of a command and two boolean
                // properties as strings, so renaming those view-model members needs the same
                // change here.
                actionButtom.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/MoreActions.png",
                    "MoreActionsCmd", "IsMoreActionsEnabled", "IsToolbarOpen", UpdateMouseOverStatus);
                actionButtom.GotFocus += TransparentWindow_GotFocus;
                RegisterPageAccelerators(actionButtom);
                _moreActionTransparentWindow = new TransparentWindow(MoreActionsPlaceGrid);
                _moreActionTransparentWindow.WindowBaseContent = actionButtom;
                _moreActionTransparentWindow.UpdateWindowSettings();
                // Gives the view model its own reference to the more-actions window.
                ViewModel.MoreActionTransparentWindow = _moreActionTransparentWindow;
            }

            if (_nextSlideTransparentWindow == null)
            {
                var nextSlideButton = new RoundActionButton();
                AddRxDisposable(nextSlideButton);
                nextSlideButton.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/NextSlide.png",
                    "NextSlideCmd", "IsNextSlideEnabled", "IsToolbarOpen",
                    UpdateMouseOverStatus);
                nextSlideButton.GotFocus += TransparentWindow_GotFocus;
                RegisterPageAccelerators(nextSlideButton);
                _nextSlideTransparentWindow = new TransparentWindow(NextPlaceGrid);
                _nextSlideTransparentWindow.WindowBaseContent = nextSlideButton;
                _nextSlideTransparentWindow.UpdateWindowSettings();
            }

            if (_prevSlideTransparentWindow == null)
            {
                var prevSlideButton = new RoundActionButton();
                AddRxDisposable(prevSlideButton);
                prevSlideButton.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/PreviousSlide.png",
                    "PreviousSlideCmd", "IsPreviousSlideEnabled", "IsToolbarOpen",
                    UpdateMouseOverStatus);
                prevSlideButton.GotFocus += TransparentWindow_GotFocus;
                RegisterPageAccelerators(prevSlideButton);
                _prevSlideTransparentWindow = new TransparentWindow(PreviousPlaceGrid);
                _prevSlideTransparentWindow.WindowBaseContent = prevSlideButton;
                _prevSlideTransparentWindow.UpdateWindowSettings();
            }

            // Unlike the other three buttons, no GotFocus handler is attached here, and
            // CleanUpTransparentWindows correspondingly detaches none.
            if (_slideTrayButtonTransparentWindow == null)
            {
                var slideTrayButton = new RoundActionButton();
                AddRxDisposable(slideTrayButton);
                slideTrayButton.Init(ViewModel, "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/SlideTray.png",
                    "OpenSlideTrayCmd","IsSlideTrayEnabled", "IsToolbarOpen", UpdateMouseOverStatus);
                RegisterPageAccelerators(slideTrayButton);
                _slideTrayButtonTransparentWindow = new TransparentWindow(ShowSlidesPlaceGrid);
                _slideTrayButtonTransparentWindow.WindowBaseContent = slideTrayButton;
                _slideTrayButtonTransparentWindow.UpdateWindowSettings();
            }

            // WhenAnyValue emits the current value on subscription, so AdjustSlideNotes also runs
            // once at load; ObserveOn keeps the row changes on the UI thread.
            AddRxDisposable(ViewModel.WhenAnyValue(x => x.CanShowSlideNotes).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                AdjustSlideNotes();
            }));

            AddRxDisposable(ViewModel.WhenAnyValue(x => x.VmClmContentViewer).ObserveOn(RxApp.MainThreadScheduler).Subscribe(vmClmContentViewer =>
            {
                ClmContentViewer.DataContext = ViewModel.VmClmContentViewer;
            }));

            // Unsubscribing first keeps a repeated Loaded event from registering OnOverlayOpened
            // twice with the Prism event.
            _eventAggregator.GetEvent<OverlayOpenedEvent>()?.Unsubscribe(OnOverlayOpened);
            
            _eventAggregator.GetEvent<OverlayOpenedEvent>().Subscribe(OnOverlayOpened);

            // This plain event is not tracked in _rxDisposables; CleanUpEvents removes it.
            ViewModel.WebView2MouseMove += OnWebView2MouseMove;
            
            // Toolbar visibility switches whether the four button windows take clicks or let them
            // pass through.
            AddRxDisposable(ViewModel.WhenAnyValue(x => x.IsToolbarOpen).ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                isOpen => { SetToolWindowPassThrough(isOpen); }));

            AddRxDisposable(ViewModel.WhenAnyValue(x => x.IsSlideTrayOpen).ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                isSlideTrayOpen => {CheckToolBarState();}));

            AddRxDisposable(ViewModel.WhenAnyValue(x => x.RemoteClmStatusIndicator).ObserveOn(RxApp.MainThreadScheduler).Subscribe(status =>
            {
                UpdateRemoteCLMConnectivityBorder(status);
            }));

            PointerPressed += Page_PointerPressed;

            // Moves focus into the page content so the page-level accelerators receive key presses
            // right after loading.
            XamlRoot.Content.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
        }
        else
        {
            throw new Exception("Invalid DataContext.");
        }
    }

    private void OnOverlayOpened()
    {
        // Any overlay opening anywhere that publishes the Prism event closes the toolbar.
        ShowToolBar(false);
    }

    private void Page_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        ResetInactivityTimer();
    }

    private void UpdateRemoteCLMConnectivityBorder(RemoteClmStatusIndicator status)
    {
        // Every status other than Connected is treated as disconnected, giving the critical-colour
        // border.
        var isConnected = status.Status == RemoteClmStatus.Connected;

        ContentGrid.BorderThickness = new Thickness(3);
        // The theme resources are cast straight to Color, so both keys must resolve to Color
        // values.
        var color = (Color)(isConnected ?
            Application.Current.Resources["SystemFillColorSuccess"] :
            Application.Current.Resources["SystemFillColorCritical"]);

        ContentGrid.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(color);

        // The border always follows the status, but the notification bars change only when the
        // flag is set; otherwise they keep their previous state.
        if (status.ShouldShowNotificationBar)
        {
            SharingContentNotification.IsOpen = isConnected;
            ConnectionLostNotification.IsOpen = !isConnected;
        }
    }

    private void SetToolWindowPassThrough(bool isOpen)
    {
        // With the toolbar open, click-through is off and the button windows receive clicks;
        // closed, clicks pass through to the content beneath.
        _moreActionTransparentWindow?.SetAllowClickThrough(!isOpen);
        _prevSlideTransparentWindow?.SetAllowClickThrough(!isOpen);
        _nextSlideTransparentWindow?.SetAllowClickThrough(!isOpen);
        _slideTrayButtonTransparentWindow?.SetAllowClickThrough(!isOpen);
    }

    /// <summary>
    /// Overlay windows are torn down first, then subscriptions and page handlers, and the view
    /// model is cleaned last.
    /// </summary>
    private void CleanUp()
    {
        CleanUpTransparentWindows();
        CleanupRxDisposables();
        CleanUpEvents();

        ViewModel?.CleanUp();
    }

    public void CleanUpTransparentWindows()
    {
        // Contents that are not UserControls become null here and are skipped by
        // CleanUpKeyboardAccelerator.
        CleanUpKeyboardAccelerator(_slideTrayTransparentWindow?.WindowBaseContent as UserControl);
        CleanUpKeyboardAccelerator(_moreActionTransparentWindow?.WindowBaseContent as UserControl);
        CleanUpKeyboardAccelerator(_nextSlideTransparentWindow?.WindowBaseContent as UserControl);
        CleanUpKeyboardAccelerator(_prevSlideTransparentWindow?.WindowBaseContent as UserControl);
        CleanUpKeyboardAccelerator(_slideTrayButtonTransparentWindow?.WindowBaseContent as UserControl);

        var actionButtom = _moreActionTransparentWindow?.WindowBaseContent as UIElement;

        if (actionButtom != null)
        {
            actionButtom.GotFocus -= TransparentWindow_GotFocus;
        }

        var nextSlideButton = _nextSlideTransparentWindow?.WindowBaseContent as UIElement;

        if (nextSlideButton != null)
        {
            nextSlideButton.GotFocus -= TransparentWindow_GotFocus;
        }

        var prevSlideButton = _prevSlideTransparentWindow?.WindowBaseContent as UIElement;

        if (prevSlideButton != null)
        {
            prevSlideButton.GotFocus -= TransparentWindow_GotFocus;
        }

        var slideTray = _slideTrayTransparentWindow?.WindowBaseContent as UIElement;

        if (slideTray != null)
        {
            slideTray.PreviewKeyDown -= SlideTrayPreviewKeyDown;
        }

        // Each window is notified with OnTransparentWindowClose before its Close call.
        _slideTrayTransparentWindow?.OnTransparentWindowClose();
        _moreActionTransparentWindow?.OnTransparentWindowClose();
        _prevSlideTransparentWindow?.OnTransparentWindowClose();
        _nextSlideTransparentWindow?.OnTransparentWindowClose();
        _slideTrayButtonTransparentWindow?.OnTransparentWindowClose();

        _slideTrayTransparentWindow?.Close();
        _moreActionTransparentWindow?.Close();
        _prevSlideTransparentWindow?.Close();
        _nextSlideTransparentWindow?.Close();
        _slideTrayButtonTransparentWindow?.Close();
    }

    private void CleanUpEvents()
    {
        // Reverses the Prism subscription and the WebView2 handler attached in Page_Loaded.
        _eventAggregator.GetEvent<OverlayOpenedEvent>().Unsubscribe(OnOverlayOpened);

        ViewModel.WebView2MouseMove -= OnWebView2MouseMove;

        Loaded -= Page_Loaded;
        PointerMoved -= Page_MouseMove;
        Unloaded -= Page_Unloaded;
        mainContentGrid.SizeChanged -= MainContentGrid_SizeChanged;

        PointerPressed -= Page_PointerPressed;

        if (_pointerEventHandler != null)
        {
            // Removes the handledEventsToo handler added in the constructor, using the same stored
            // delegate.
            PropertyTextBox.RemoveHandler(UIElement.PointerPressedEvent, _pointerEventHandler);
            _pointerEventHandler = null;
        }

        // Removes the page-level accelerators registered in the constructor.
        CleanUpKeyboardAccelerator(this);
        
        ContentGrid.Loaded -= ContentGrid_Loaded;
        ContentGrid2.Loaded -= ContentGrid_Loaded;
    }

    private void CleanUpKeyboardAccelerator(UIElement uiElement)
    {
        if (uiElement == null)
        {
            return;
        }

        // Detaches Invoked from each accelerator before the collection is cleared, so no
        // accelerator keeps a reference to this page's handler.
        foreach (var accelerator in uiElement.KeyboardAccelerators)
        {
            accelerator.Invoked -= Accelerator_Invoked;
        }

        uiElement.KeyboardAccelerators.Clear();
    }

    private void MainContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        try
        {
            //Only act on height changes
            if (e.PreviousSize.Height == e.NewSize.Height)
            {
                // Width-only resizes return early and leave the max height as it is.
                return;
            }

            var converter = new SlideNotesMaxHeightConverter
            {
                DefaultHeight = DEFAULT_HEIGHT_SLIDE_NOTES,
                MaxHeightPercentage = 0.75
            };

            // The converter derives the notes row's max height from the grid's current height,
            // using the 40-pixel default and a 75 percent ratio.
            rowSlideNotes.MaxHeight = (double)converter.Convert(mainContentGrid.ActualHeight, null, null, null);
        }
        catch (Exception e2)
        {
            // If the conversion fails, the notes row is capped at zero height and effectively
            // collapses.
            rowSlideNotes.MaxHeight = 0;
        }
    }

    private void OnWebView2MouseMove(object sender, RoutedEventArgs e)
    {
        ResetInactivityTimer();
        CheckToolBarState();
    }

    private void Page_Unloaded(object sender, RoutedEventArgs routedEventArgs)
    {
        CleanUp();
    }

    private void Page_MouseMove(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
    {
        ResetInactivityTimer();
        CheckToolBarState();
    }

    private void UpdateMouseOverStatus(bool isMouseOver)
    {
        if (ViewModel == null)
        {
            return;
        }

        ViewModel.IsMouseOverToolBar = isMouseOver;
    }

    private void AdjustSlideNotes()
    {
        try
        {
            // These two checks return when the splitter height already matches the wanted state: 0
            // while notes are hidden, 4 while they are shown.
            if (!ViewModel.CanShowSlideNotes && rowGridSplitter.Height.Value == 0)
            {
                return;
            }

            if (ViewModel.CanShowSlideNotes && rowGridSplitter.Height.Value == DEFAULT_HEIGHT_GRID_SPLITTER)
            {
                return;
            }

            if (!ViewModel.CanShowSlideNotes)
            {
                // Only a pixel height is saved; a star-sized row is skipped, and with no slide
                // notes the default 40 is saved instead of the current height.
                if (rowSlideNotes.Height.GridUnitType != GridUnitType.Star)
                {
                    _previousHeightSlideNotes = ViewModel.HasSlideNotes ? rowSlideNotes.Height.Value : DEFAULT_HEIGHT_SLIDE_NOTES;
                }

                rowGridSplitter.Height = new GridLength(0);
                rowSlideNotes.Height = new GridLength(0);
            }
            else
            {
                var isMinimized = false;

                // A saved height is restored only when coming from the hidden state; for example,
                // a notes row dragged to 120 and then hidden saves 120, and showing it again sets
                // 120, while the first show sets 40.
                if (rowGridSplitter.Height.Value == 0 && ViewModel.CanShowSlideNotes && _previousHeightSlideNotes > -1)
                {
                    isMinimized = true;
                }

                rowGridSplitter.Height = new GridLength(DEFAULT_HEIGHT_GRID_SPLITTER);
                rowSlideNotes.Height = new GridLength(isMinimized ? _previousHeightSlideNotes : DEFAULT_HEIGHT_SLIDE_NOTES);
            }
        }
        catch (Exception e)
        {
            // On any failure both rows are hidden after saving the current notes height, and the
            // error is logged.
            _previousHeightSlideNotes = rowSlideNotes.Height.Value;
            rowGridSplitter.Height = new GridLength(0);
            rowSlideNotes.Height = new GridLength(0);
            var logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
            logger.Error(e);
        }
    }
    
    private void Accelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        try
        {
            ResetInactivityTimer();
            var modifiers = args.KeyboardAccelerator.Modifiers;
            // Bit-mask tests, so extra modifiers do not stop a match; Ctrl+Shift still satisfies
            // hasControlModifier.
            bool hasControlModifier = (modifiers & VirtualKeyModifiers.Control) == VirtualKeyModifiers.Control;

            // Ctrl+Shift+S has to be tested before Ctrl+S, because the Ctrl+S branch checks only
            // the Control bit and would otherwise catch it.
            if (hasControlModifier && (modifiers & VirtualKeyModifiers.Shift) == VirtualKeyModifiers.Shift
                && args.KeyboardAccelerator.Key == VirtualKey.S)
            {
                if (!ViewModel.IsMediaUnavailable)
                {
                    ViewModel.DuplicatePresentationCommand.Execute(null);
                }

                // Marked handled even when media is unavailable, so the key never reaches
                // navigation.
                args.Handled = true;
            }
            else if (hasControlModifier && args.KeyboardAccelerator.Key == VirtualKey.S)
            {
                if (ViewModel.IsSlideTrayEnabled)
                {
                    if (!ViewModel.IsSlideTrayOpen)
                    {                        
                        ViewModel.OpenSlideTrayCmd.Execute(null);
                    }
                    else
                    {
                        // When the tray is already open, Ctrl+S reactivates the parent window
                        // instead of opening the tray again.
                        ViewModel.ParentWindow.Activate();
                    }
                }

                args.Handled = true;
            }
            else if (hasControlModifier && args.KeyboardAccelerator.Key == VirtualKey.L)
            {
                ViewModel.VmClmContentViewer?.SlideRotate(RotateAction.Left);
                args.Handled = true;
            }
            else if (hasControlModifier && args.KeyboardAccelerator.Key == VirtualKey.R)
            {
                ViewModel.VmClmContentViewer?.SlideRotate(RotateAction.Right);
                args.Handled = true;
            }
            else if (hasControlModifier && args.KeyboardAccelerator.Key == VirtualKey.N)
            {
                ViewModel.NewPresentationCommand.Execute(null);
                args.Handled = true;
            }
            else if (hasControlModifier && args.KeyboardAccelerator.Key == VirtualKey.W)
            {
                ViewModel.CloseButtonCommand.Execute(null);
                args.Handled = true;
            }
            else if (hasControlModifier && args.KeyboardAccelerator.Key == VirtualKey.O)
            {
                ViewModel.ShowMediaLibraryCommand.Execute(null);
                args.Handled = true;
            }
            else if (args.KeyboardAccelerator.Key == VirtualKey.Delete)
            {
                if (!ViewModel.IsMediaUnavailable)
                {
                    ViewModel.DeleteSlides();
                }
                
                args.Handled = true;
            }

            // if event hasn't been handled by the command try handle navigation
            if(args.Handled == false && ViewModel.NaviControls.ProcessNaviKey(args.KeyboardAccelerator.Key, args.KeyboardAccelerator.Modifiers))
            {
                args.Handled = true;
            }
        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed; args.Handled keeps whatever value it had before
            // the failure.
            var logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
            logger.Error(e);
        }
    }

    private void TransparentWindow_GotFocus(object sender, RoutedEventArgs e)
    {
        ResetInactivityTimer();
        // Focus landing on a button window hands activation back to the parent window unless the
        // slide tray is open.
        if (ViewModel != null && !ViewModel.IsSlideTrayOpen)
        {
            ViewModel?.ParentWindow?.Activate();
        }
    }

    private void SlideTrayPreviewKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e) {
        ResetInactivityTimer();
        // Only Escape is forwarded to navigation, with no modifiers; other keys continue to the
        // tray's own handling.
        if (e.Key == VirtualKey.Escape)
        {
            ViewModel.NaviControls.ProcessNaviKey(e.Key, VirtualKeyModifiers.None);
            e.Handled = true;
        }
    }

    public void CheckToolBarState()
    {
        // The tray window lets clicks through only while the tray is closed.
        _slideTrayTransparentWindow?.SetAllowClickThrough(!ViewModel.IsSlideTrayOpen);

        if (!IsToolBarEnabled)
        {
            ShowToolBar(false);
            return;
        }

        ShowToolBar(true);
    }

    private void ShowToolBar(bool isShow)
    {
        if (ViewModel == null)
        {
            return;
        }

        ResetInactivityTimer();

        // A request to show still closes the toolbar when IsToolBarEnabled is false.
        if (isShow && IsToolBarEnabled)
        {
            ViewModel.IsToolbarOpen = true;
        }
        else
        {
            ViewModel.IsToolbarOpen = false;
        }
    }

    /// <summary>
    /// The toolbar is allowed only with a view model and parent window, available media, and no
    /// slide tray or overlay open.
    /// </summary>
    private bool IsToolBarEnabled
        => ViewModel != null
            && ViewModel.ParentWindow != null
            && !ViewModel.IsMediaUnavailable
            && !ViewModel.IsSlideTrayOpen
            && !ViewModel.IsOverlayOpen;

    /// <summary>
    /// Awaits FinishInitAfterLoaded before handing over the notification service, so initialization
    /// completes first.
    /// </summary>
    private async void ContentGrid_Loaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            await ViewModel.FinishInitAfterLoaded();
            ViewModel.InitNotificationService(CreateNewNotificationService());
        }
    }

    /// <summary>
    /// Both resource keys must exist in the page resources, otherwise the casts throw.
    /// </summary>
    private INotificationService CreateNewNotificationService()
    => new NotificationManager(NotificationStackPanel, (DataTemplate)Resources["NotificationContentTemplate"], (Style)Resources["NotificationBarStyle"]);

    protected void AddRxDisposable(IDisposable disposable)
    {
        _rxDisposables.Add(disposable);
    }

    protected void CleanupRxDisposables()
    {
        // Disposes the entries in the order they were added, then empties and drops the list.
        _rxDisposables.ForEach((x) => { x.Dispose(); x = null; });
        _rxDisposables.Clear();
        _rxDisposables = null;
    }

    /// <summary>
    /// Does nothing when there is no view model.
    /// </summary>
    private void ResetInactivityTimer() => ViewModel?.ResetInactivityTimer();
}
