/*
 * Code-behind for a WinUI thumbnail pane that expects a VMRemoteClmThumbnailPane as its
 * DataContext and passes pointer, size and load events from the XAML on to it. On load it
 * subscribes to changes in the view model's Thumbnails collection, delivered on the main thread,
 * so the wrap panel can be realigned. Thumbnail grids are recorded as they load. On unload their
 * handlers are detached along with the control's own handlers, and the subscriptions are disposed.
 * Hovering a thumbnail sets VMThumbnail.IsHovering, and a plain press forwards the thumbnail to
 * OnThumbnailClick. Keyboard accelerators are registered in the constructor and target lvSlides.
 */
#pragma warning disable CS0105

using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Features.ClmFullWindowPopup;
using Tortenex.CrmDesktop.Views.Utils;
using Tortenex.CrmDesktop.WinHandles.Features.ClmFullWindowPopups;
using MelneDor.Common.Wrappers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ReactiveUI;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers.Repositories;
using Tortenex.CrmDesktop.WinHandles.Infrastructure.Navigation;
using DynamicData.Binding;
using Newtonsoft.Json;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.DisplayFunctions;
using ValroNor.Repositories.VirtualObject;
using Tortenex.CrmDesktop.ViewModels.Features.ClmFullWindowPopup.Message;
using CommunityToolkit.WinUI.Controls;
using Microsoft.Xaml.Interactivity;
using ValroNor.Repositories;
using ClmPlayer.ViewModel.Features.ClmFullWindowPopup;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common;
using Tortenex.CrmDesktop.Common.ViewModels;
using Tortenex.CrmDesktop.ValroNor.Repositories.State;
using WinUIEx;
using Tortenex.CrmDesktop.Universal.VOD.Security.BundleACL;
using Tortenex.CrmDesktop.Universal;
using ClmPlayer.ViewModel;
using ClmPlayer.Metadata;

namespace ClmPlayer.View.Controls
{
#pragma warning restore CS0105

    public partial class VRemoteClmThumbnailPane : UserControl, IKeyboardAcceleratorTarget
    {
        /// <summary>
        /// Backing dependency property for IsLightTheme, defaulting to false; the CLR wrapper at
        /// the end of the class reads and writes it through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty IsLightThemeProperty = DependencyProperty.Register(
            "IsLightTheme", typeof(Boolean), typeof(VRemoteClmThumbnailPane), new PropertyMetadata(false));

        /// <summary>
        /// Set by WrapPanel_Loaded and reset to null on unload; AdjustWrapPanel does nothing while
        /// it is null.
        /// </summary>
        private WrapPanel _WrapPanel;
        /// <summary>
        /// Owns the accelerators added in the constructor; VThumbnailPane_OnUnloaded clears them.
        /// </summary>
        private KeyboardAcceleratorHelper _kbAcceleratorListView;

        /// <summary>
        /// Filled by AddRxDisposable and emptied by CleanupRxDisposables, which disposes every
        /// entry on unload.
        /// </summary>
        private List<IDisposable> _rxDisposables = new List<IDisposable>();
        /// <summary>
        /// Grids recorded by ThumbnailGrid_OnLoaded so that VThumbnailPane_OnUnloaded can detach
        /// their four handlers.
        /// </summary>
        private List<Grid> _cleanupGrids = new List<Grid>();

        public VRemoteClmThumbnailPane()
        {
            this.InitializeComponent();
            // The last argument is true for Ctrl+A and Delete and false for the four arrow
            // combinations; what it controls is defined by KeyboardAcceleratorHelper.
            _kbAcceleratorListView = new KeyboardAcceleratorHelper(this);
            _kbAcceleratorListView.AddKeyboardAccelerator(global::Windows.System.VirtualKey.A, global::Windows.System.VirtualKeyModifiers.Control, true);
            _kbAcceleratorListView.AddKeyboardAccelerator(global::Windows.System.VirtualKey.Delete, global::Windows.System.VirtualKeyModifiers.None, true);
            _kbAcceleratorListView.AddKeyboardAccelerator(global::Windows.System.VirtualKey.Left, global::Windows.System.VirtualKeyModifiers.Shift, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(global::Windows.System.VirtualKey.Right, global::Windows.System.VirtualKeyModifiers.Shift, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(global::Windows.System.VirtualKey.Left, global::Windows.System.VirtualKeyModifiers.None, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(global::Windows.System.VirtualKey.Right, global::Windows.System.VirtualKeyModifiers.None, false);
        }

        /// <summary>
        /// Yields null when DataContext is missing or of another type, so handlers that dereference
        /// it throw; the ones inside try/catch log the error instead.
        /// </summary>
        private VMRemoteClmThumbnailPane ViewModel => DataContext as VMRemoteClmThumbnailPane;

        public void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            try
            {
                var incomingModifiers = args.KeyboardAccelerator.Modifiers;
            }
            catch (Exception ex)
            {
                // Errors are only logged through the ILogWrapper resolved from the service
                // locator, so an accelerator never propagates an exception to the caller.
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            VMRemoteClmThumbnailPane viewModel = DataContext as VMRemoteClmThumbnailPane;

            if (viewModel != null)
            {
                // ToObservableChangeSet emits on each add, remove or move in Thumbnails. ObserveOn
                // makes AdjustWrapPanel touch UI elements on the UI thread, and the subscription
                // is stored so unload can dispose it.
                AddRxDisposable(viewModel.Thumbnails.ToObservableChangeSet().ObserveOn(RxApp.MainThreadScheduler).Subscribe(changeSet =>
                {
                    AdjustWrapPanel();
                }));

                // Starts in the Normal state, which gives the background 0.85 opacity.
                UpdateBackgroundOpacity(ClmPresentState.Normal);
            }
            else
            {
                // Loading the control without this view model as DataContext is treated as an
                // error and throws.
                throw new Exception("Expecting VMRemoteClmThumbnailPane.");
            }
        }

        /// <summary>
        /// Present makes the background fully opaque (1), and any other state uses 0.85.
        /// </summary>
        private void UpdateBackgroundOpacity(ClmPresentState presentState)
        {
            if (presentState == ClmPresentState.Present)
            {
                mainGrid.Background.Opacity = 1;
            }
            else
            {
                mainGrid.Background.Opacity = 0.85;
            }
        }

        private void Thumbnail_MouseEnter(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                // The sender is the item's Grid, whose DataContext is that item's VMThumbnail; any
                // other sender or data context is ignored.
                Grid grid = sender as Grid;
                if (grid != null)
                {
                    VMThumbnail thumbnail = grid.DataContext as VMThumbnail;
                    if (thumbnail != null)
                    {
                        thumbnail.IsHovering = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        private void Thumbnail_MouseLeave(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid != null)
                {
                    // Mirrors Thumbnail_MouseEnter, clearing the hover flag on the same
                    // VMThumbnail.
                    VMThumbnail thumbnail = grid.DataContext as VMThumbnail;
                    if (thumbnail != null)
                    {
                        thumbnail.IsHovering = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        private void thumbListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands the loaded ListView to the view model; the direct cast throws for a missing or
            // mismatched DataContext, and that error is logged.
            try
            {
                ((VMRemoteClmThumbnailPane)DataContext).ThumbListView = sender as ListView;
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }


        private void ListView_MouseEnter(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                // Widens the scroll bar thumb while the pointer is over the list;
                // ListView_MouseLeave restores the collapsed width.
                this.ViewModel.ScrollBarThumbWidth = ConstantsClm.SCROLLBAR_EXPANDED_WIDTH;
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        private void ListView_MouseLeave(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                this.ViewModel.ScrollBarThumbWidth = ConstantsClm.SCROLLBAR_COLLAPSED_WIDTH;
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }


        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Only width changes reach UpdateThumbWidth; a change in height alone is ignored.
                if (e.NewSize.Width != e.PreviousSize.Width)
                {
                    if (this.ViewModel != null)
                    {
                        this.ViewModel.UpdateThumbWidth(e.NewSize.Width);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }

        }
        private void ImageGrid_OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                // The AND is nonzero when Ctrl, Shift or both are held, so such presses return
                // before OnThumbnailClick and only a plain press counts as a click.
                if ((Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys() & (global::Windows.System.VirtualKeyModifiers.Control | global::Windows.System.VirtualKeyModifiers.Shift)) > 0)
                {
                    return;
                }
                // Cast to FrameworkElement rather than Grid, so any element whose DataContext is a
                // VMThumbnail can raise the click.
                var grid = sender as FrameworkElement;
                if (grid != null)
                {
                    VMThumbnail thumbnail = grid.DataContext as VMThumbnail;
                    if (thumbnail != null)
                    {
                        this.ViewModel.OnThumbnailClick(thumbnail);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        /// <summary>
        /// Accelerators registered by the helper are routed to the slide list rather than to the
        /// pane.
        /// </summary>
        public UIElement KeyboardAcceleratorTarget => lvSlides;

        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustWrapPanel();
        }

        private void WrapPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the panel for AdjustWrapPanel and for unload cleanup; any other sender type
            // throws.
            WrapPanel wp = sender as WrapPanel;
            if (wp != null)
            {
                _WrapPanel = wp;
            }
            else
            {
                throw new Exception("Expecting WrapPanel");
            }
        }


        /// <summary>
        /// Left-aligns the wrap panel once the list has at least one item. With no panel, no view
        /// model or zero items it changes nothing, and it never sets any other alignment.
        /// </summary>
        void AdjustWrapPanel()
        {
            if (_WrapPanel != null)
            {
                if (this.ViewModel != null)
                {
                    // The null-conditional makes the comparison false when lvSlides is null, so a
                    // missing list counts as empty.
                    if (lvSlides?.Items.Count > 0)
                    {
                        _WrapPanel.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                }
            }
        }

        private void ThumbnailGrid_MouseDown(object sender, PointerRoutedEventArgs e)
        {
            // Runs only when multi-selection is off, where a Ctrl-press would otherwise add to the
            // selection.
            if (!this.ViewModel.AllowMultiSelection)
            {
                /* If not allowing multi-selection we can undo the selection in the OnSelectionChanged
                 * handler but we can get issues with updating the visuals. This reduces some of those
                 * issues. */
                var modifiers = Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys();
                // Exact equality: Ctrl alone is swallowed by setting Handled, while Ctrl+Shift or
                // Shift alone pass through.
                if (modifiers == global::Windows.System.VirtualKeyModifiers.Control)
                {
                    e.Handled = true;
                }
            }
        }

        private void LvSlides_OnContextRequested(UIElement sender, ContextRequestedEventArgs args)
        {
        }

        /// <summary>
        /// GetCursorPos gives screen pixels, ScreenToClient makes them relative to the parent
        /// window, and dividing by the DPI scale yields device-independent units. For example,
        /// client X 301 at scale 1.5 gives 200.67, truncated to 200 by the int cast.
        /// </summary>
        private global::Windows.Foundation.Point GetCursorDropPosition()
        {
            var window = this.ViewModel.VMClmPlayer.ParentWindow;
            var scaleFactor = DisplayFunctions.Display.GetWindowDPIScale(window.WindowHandle);
            Win32Wrapper.Win32Point screen = default(Win32Wrapper.Win32Point);
            Win32Wrapper.GetCursorPos(ref screen);
            Win32Wrapper.ScreenToClient(window.WindowHandle, ref screen);
            screen.X = (int)(screen.X / scaleFactor.DpiScaleX);
            screen.Y = (int)(screen.Y / scaleFactor.DpiScaleY);
            return new global::Windows.Foundation.Point(screen.X, screen.Y);
        }

        /// <summary>
        /// After this runs, putting the same instance back in the tree does not rerun
        /// UserControl_Loaded, because that handler is removed here too.
        /// </summary>
        private void VThumbnailPane_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Cleanup delegate bindings
            this.Loaded -= UserControl_Loaded;
            this.Unloaded -= VThumbnailPane_OnUnloaded;
            _kbAcceleratorListView.Clear();
            mainGrid.SizeChanged -= Grid_SizeChanged;
            if (_WrapPanel != null)
            {
                _WrapPanel.Loaded -= WrapPanel_Loaded;
                _WrapPanel.SizeChanged -= WrapPanel_SizeChanged;
                _WrapPanel = null;
            }
            lvSlides.Loaded -= thumbListView_Loaded;
            lvSlides.ContextRequested -= LvSlides_OnContextRequested;
            lvSlides.PointerEntered -= ListView_MouseEnter;
            lvSlides.PointerExited -= ListView_MouseLeave;
            // Each grid recorded on load has all four of its handlers detached before the list is
            // emptied.
            foreach (var grid in _cleanupGrids)
            {
                grid.Loaded -= ThumbnailGrid_OnLoaded;
                grid.PointerEntered -= Thumbnail_MouseEnter;
                grid.PointerExited -= Thumbnail_MouseLeave;
                grid.PointerPressed -= ThumbnailGrid_MouseDown;
            }
            _cleanupGrids.Clear();

            // Disposing the subscriptions stops later Thumbnails changes from calling
            // AdjustWrapPanel on the unloaded control.
            CleanupRxDisposables();
        }

        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        protected void CleanupRxDisposables()
        {
            // Disposes in insertion order, then clears the list so a second cleanup call disposes
            // nothing again.
            _rxDisposables.ForEach(x => x.Dispose());
            _rxDisposables.Clear();
        }


        private void ThumbnailGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                // The Contains check stores each grid once even if its Loaded event fires more
                // than once.
                if (!_cleanupGrids.Contains(grid))
                {
                    _cleanupGrids.Add(grid);
                }
            }
        }
        /// <summary>
        /// Pairs a presentation id with a list of its slides; the list starts empty rather than
        /// null.
        /// </summary>
        private class SlideData
        {
            public string _presentationId;
            public List<LogicalPresentationSlide> _slides = new List<LogicalPresentationSlide>();
        }

        /// <summary>
        /// Fills the caller's INPUT in place via ref for a single keyboard event: type KEYBOARD,
        /// the given virtual key and flags, with scan code, time and extra info set to zero.
        /// </summary>
        private static void CreateKeybdInput(ref Win32Wrapper.INPUT inp, Win32Wrapper.VirtualKeyShort wVK, Win32Wrapper.KEYEVENTF flag)
        {
            inp.type = Win32Wrapper.InputType.KEYBOARD;
            inp.U.ki = new Win32Wrapper.KEYBDINPUT
            {
                wVk = wVK,
                wScan = 0,
                time = 0,
                dwExtraInfo = UIntPtr.Zero,
                dwFlags = flag
            };
        }

        /// <summary>
        /// CLR wrapper over IsLightThemeProperty, so XAML bindings and code share one stored value.
        /// </summary>
        public bool IsLightTheme
        {
            get { return (bool)GetValue(IsLightThemeProperty); }
            set { SetValue(IsLightThemeProperty, value); }
        }
    }
}
