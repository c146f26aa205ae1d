/*
 * Hosts CLM slide content and hands its grid and zoom-and-pan control to the view model. It sends
 * key presses and context requests to the player's navigation, and turns horizontal swipes into
 * previous or next slide actions. On unload it detaches its grid handlers and waits for the next
 * Loaded to reattach them and refresh the references. Swipe handling spans two events that share
 * _manipulationStartPoint: the start records a point only when a swipe is allowed, and completion
 * compares against it and clears it.
 */
using ClmPlayer.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using MelneDor.Common.Applications.Models;
using System;
using Windows.Foundation;
using Tortenex.CrmDesktop;
using Tortenex.CrmDesktop.Common.Features;

namespace ClmPlayer.View.Controls;

public partial class VClmContentViewer : UserControl
{
    /// <summary>
    /// Null means no swipe is being tracked, either none is in progress or the current slide does
    /// not allow one.
    /// </summary>
    private Point? _manipulationStartPoint;

    protected VMClmContentViewer ViewModel => DataContext as VMClmContentViewer;

    public VClmContentViewer()
    {
        InitializeComponent();
    }

    private void ContentPresenter_Loaded(object sender, RoutedEventArgs eventArgs)
    {
        UpdateControlReferences();
    }

    private void ContentMainGrid_ContextMenuOpening(UIElement uiElement,
        ContextRequestedEventArgs e)
    {
        // Only in Present mode is the request forwarded as the Application virtual key; when
        // navigation consumes it, the context menu is suppressed.
        if (ViewModel is { PresentMode: ClmPresentState.Present }
            && ViewModel.ClmPlayer.NaviControls.ProcessNaviKey(global::Windows.System
                .VirtualKey.Application,
                Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys(), null))
        {
            e.Handled = true;
        }
    }

    private void ContentMainGrid_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Without a view model the null result becomes false and the key stays unhandled.
        if (ViewModel?.ClmPlayer.NaviControls.ProcessNaviKey(e.Key,
                Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys(), null) ?? false)
        {
            e.Handled = true;
        }
    }

    private void ContentMainGrid_OnDataContextChanged(FrameworkElement sender,
        DataContextChangedEventArgs args)
    {
        UpdateControlReferences();
    }

    /// <summary>
    /// Runs on load, data context change and reload, so a new view model is pointed at this
    /// instance's grid and zoom control.
    /// </summary>
    private void UpdateControlReferences()
    {
        if (ViewModel != null)
        {
            ViewModel.ContentViewerPresenter = ContentMainGrid;
            ViewModel.ZoomAndPanCtrl = zoomAndPanCtrl;
        }
    }

    private void ContentMainGrid_OnUnloaded(object sender, RoutedEventArgs e)
    {
        ContentMainGrid.Loaded -= ContentPresenter_Loaded;
        ContentMainGrid.DataContextChanged -= ContentMainGrid_OnDataContextChanged;
        ContentMainGrid.ContextRequested -= ContentMainGrid_ContextMenuOpening;
        ContentMainGrid.KeyDown -= ContentMainGrid_KeyDown;
        ContentMainGrid.Unloaded -= ContentMainGrid_OnUnloaded;

        // re-attach on the next load
        ContentMainGrid.Loaded += ContentMainGrid_OnReloaded;
    }

    private void ContentMainGrid_OnReloaded(object sender, RoutedEventArgs e)
    {
        // The one-shot reload handler removes itself first, so later loads go through
        // ContentPresenter_Loaded only.
        ContentMainGrid.Loaded -= ContentMainGrid_OnReloaded;
        ContentMainGrid.Loaded += ContentPresenter_Loaded;
        ContentMainGrid.DataContextChanged += ContentMainGrid_OnDataContextChanged;
        ContentMainGrid.ContextRequested += ContentMainGrid_ContextMenuOpening;
        ContentMainGrid.KeyDown += ContentMainGrid_KeyDown;
        ContentMainGrid.Unloaded += ContentMainGrid_OnUnloaded;
        UpdateControlReferences();
    }

    private void ContentMainGrid_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs args)
    {
        // A point is kept only in Present mode for a LogicalKeyMessage whose DisableActions is
        // non-null and lacks "swipe__v" in any case; a null DisableActions compares as not false,
        // so no swipe is tracked.
        _manipulationStartPoint = ViewModel?.PresentMode == ClmPresentState.Present && ViewModel.CurrentKeyMessage is LogicalKeyMessage slide && slide.DisableActions?.Contains("swipe__v",
                StringComparison.OrdinalIgnoreCase) == false ? args.Position : null;
    }

    private void ContentMainGrid_ManipulationCompleted(object sender,
        ManipulationCompletedRoutedEventArgs args)
    {
        if (_manipulationStartPoint != null && ViewModel != null)
        {
            //Calculate PageWidth Size / 3 eg: 1024/3 = 341 
            int threshold = (int)ActualWidth / 3;

            // Sensitivity "1" halves and "2" quarters the threshold; at width 1024 that is 341,
            // 170 or 85, and any other value keeps 341.
            if (ViewModel.SwipeSensitivity == "1")
                threshold = threshold / 2;
            else if (ViewModel.SwipeSensitivity == "2")
            {
                threshold = threshold / 4;
            }

            // Moving right past the threshold goes back and moving left goes forward; a smaller
            // move changes no slide but still clears the point and marks the event handled.
            if (args.Position.X > _manipulationStartPoint.Value.X + threshold)
            {
                ViewModel.ClmPlayer?.ProcessNaviAction(Utils.Actions.PreviousSlide);
                ViewModel.AlreadySwiped = true;
            }
            else if (args.Position.X < _manipulationStartPoint.Value.X - threshold)
            {
                ViewModel.ClmPlayer?.ProcessNaviAction(Utils.Actions.NextSlide);
                ViewModel.AlreadySwiped = true;
            }

            _manipulationStartPoint = null;
            args.Handled = true;

        }
    }
}
