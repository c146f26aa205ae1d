/*
 * Hands this viewer's root grid to its VMRemoteClmContentViewer as ContentViewerPresenter and
 * routes key presses and context-menu requests to the view model's
 * ClmPlayer.NaviControls.ProcessNaviKey. An event is marked handled only when that call returns
 * true. The grid reference is pushed on load, on data-context change and on reload. Unloading
 * detaches every grid handler and leaves a single Loaded handler that attaches them again, so the
 * cycle repeats each time the grid leaves and rejoins the tree.
 */
using CommonServiceLocator;
using ClmPlayer.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using MelneDor.Common.Interfaces;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.DisplayFunctions;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ValroNor.Events;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Windows.Foundation;
using Windows.System;

namespace ClmPlayer.View.Controls
{
    public partial class VRemoteClmContentViewer : UserControl
    {
        /// <summary>
        /// Starts as (0,0) rather than null, is set on pointer press and is cleared to null on
        /// release.
        /// </summary>
        private Point? _origPoint = new Point();

        public VRemoteClmContentViewer()
        {
            InitializeComponent();
        }

        private void ContentPresenter_TouchDown(object sender, PointerRoutedEventArgs e)
        {
            if (this.DataContext is VMRemoteClmContentViewer)
            {
                // Recorded relative to this control, and only while the DataContext is the
                // expected view model.
                _origPoint = e.GetCurrentPoint(this).Position;
            }
        }

        private void ContentMainGrid_OnPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _origPoint = null;
        }

        private void ContentPresenter_TouchMove(object sender, PointerRoutedEventArgs e)
        {
        }

        private void ContentPresenter_Loaded(object sender, RoutedEventArgs eventArgs)
        {
            UpdateControlReferences();
        }

        private void ContentMainGrid_ContextMenuOpening(UIElement uiElement,ContextRequestedEventArgs e)
        {
            var vm = DataContext as VMRemoteClmContentViewer;
            if(vm != null)
            {
                // A context request is treated as a press of the Application key with the current
                // modifiers, so it runs through the same navigation handling as that key.
                if(vm.ClmPlayer.NaviControls.ProcessNaviKey(VirtualKey.Application,Keyboard.GetModifierKeys()))
                {
                    e.Handled = true;
                }
            }
        }

        private void ContentMainGrid_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            var keyArgs = e;
            if (keyArgs != null)
            {
                //check ctrl, alt and shift
                var vm = DataContext as VMRemoteClmContentViewer;
                if (vm != null)
                {
                    // Key and modifiers go to the navigation controls together; a key they do not
                    // handle keeps routing.
                    if (vm.ClmPlayer.NaviControls.ProcessNaviKey(keyArgs.Key, Keyboard.GetModifierKeys()))
                    {
                        keyArgs.Handled = true;
                    }
                }
            }
        }

        private void ContentMainGrid_OnDataContextChanged(Microsoft.UI.Xaml.FrameworkElement sender, Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            UpdateControlReferences();
        }

        private void UpdateControlReferences()
        {
            // Does nothing when the DataContext is not a VMRemoteClmContentViewer.
            var viewModel = DataContext as VMRemoteClmContentViewer;
            if (viewModel != null)
            {
                // The inner grid, not the user control itself, becomes the view model's presenter.
                viewModel.ContentViewerPresenter = this.ContentMainGrid;
            }
        }

        /// <summary>
        /// Detaches every handler wired in the markup so the grid holds only the handler that
        /// re-attaches them when it is loaded again.
        /// </summary>
        private void ContentMainGrid_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // detach loaded
            ContentMainGrid.Loaded -= ContentPresenter_Loaded;

            // detach data context changed
            ContentMainGrid.DataContextChanged -= ContentMainGrid_OnDataContextChanged;

            // detach pointers
            ContentMainGrid.PointerPressed -= ContentPresenter_TouchDown;
            ContentMainGrid.PointerMoved -= ContentPresenter_TouchMove;
            ContentMainGrid.PointerReleased -= ContentMainGrid_OnPointerReleased;
            ContentMainGrid.ContextRequested -= ContentMainGrid_ContextMenuOpening;
            ContentMainGrid.KeyDown -= ContentMainGrid_KeyDown;

            // detach unloaded
            ContentMainGrid.Unloaded -= ContentMainGrid_OnUnloaded;

            // re-attach on the next load
            ContentMainGrid.Loaded += ContentMainGrid_OnReloaded;
        }

        private void ContentMainGrid_OnReloaded(object sender, RoutedEventArgs e)
        {
            // Removes itself first, so each later load does not attach a second copy of every
            // handler.
            ContentMainGrid.Loaded -= ContentMainGrid_OnReloaded;
            ContentMainGrid.Loaded += ContentPresenter_Loaded;
            ContentMainGrid.DataContextChanged += ContentMainGrid_OnDataContextChanged;
            ContentMainGrid.PointerPressed += ContentPresenter_TouchDown;
            ContentMainGrid.PointerMoved += ContentPresenter_TouchMove;
            ContentMainGrid.PointerReleased += ContentMainGrid_OnPointerReleased;
            ContentMainGrid.ContextRequested += ContentMainGrid_ContextMenuOpening;
            ContentMainGrid.KeyDown += ContentMainGrid_KeyDown;
            ContentMainGrid.Unloaded += ContentMainGrid_OnUnloaded;
            // DataContextChanged was detached while unloaded, so a data context set in that
            // interval is picked up here.
            UpdateControlReferences();
        }
    }
}
