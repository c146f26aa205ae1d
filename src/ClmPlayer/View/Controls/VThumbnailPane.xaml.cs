/*
 * Code-behind for the slide thumbnail list: it wires keyboard navigation, keeps the wrap panel,
 * background and context menu in step with view-model state, and runs slide drag-and-drop between
 * thumbnail lists. On load it subscribes to view-model and service properties through ReactiveUI
 * and keeps every subscription in _rxDisposables so that unload can dispose them. A drag packs the
 * selected slides as JSON into the data package. DragOver hit-tests the cursor to pick a drop
 * thumbnail and an indicator side, kept in _CurrentDropThumbnailVM and _AdornerIsRightOrBottom.
 * Drop reads both fields and hands them to the view model. The context menu is rebuilt on every
 * opening and emptied on every closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Views.Windows;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using ReactiveUI;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using ClmPlayer.View.Converter;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Views.Features;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using ClmPlayer.ViewModel;
using ClmPlayer.Metadata;
using Tortenex.CrmDesktop.DisplayFunctions;
using Prism.Events;
using MelneDor.Common.Applications.Models.Events;
using Microsoft.UI.Windowing;
using MultiSelectionDragger;
using MelneDor.Common.Wrappers.WinRTWrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal.Helpers;
using Tortenex.CrmDesktop.Views.Utils;
using Windows.Foundation;
using Windows.System;
using WinRT.Interop;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Interop;

namespace ClmPlayer.View.Controls
{
    public partial class VThumbnailPane : Microsoft.UI.Xaml.Controls.UserControl, IKeyboardAcceleratorTarget
    {
        /// <summary>
        /// Set only by WrapPanel_Loaded; while it is null, AdjustWrapPanel does nothing and
        /// GetColumnsPerRow returns 1.
        /// </summary>
        private CommunityToolkit.WinUI.Controls.WrapPanel _WrapPanel;
        private FrameworkElement _DragStartVisual;
        /// <summary>
        /// DragOver never marks this thumbnail as the drop target, so a slide can't be dropped onto
        /// itself.
        /// </summary>
        private VMThumbnail _DragStartThumbnailVM;
        /// <summary>
        /// The thumbnail whose DropTarget flag and DropIndicator currently show the drop spot; Drop
        /// passes it to the view model as the anchor, and it is null when no target is marked.
        /// </summary>
        private VMThumbnail _CurrentDropThumbnailVM;
        /// <summary>
        /// Written by TryGetVMThumbnail: true means the indicator goes on the right or bottom side
        /// of the target, false means left or top; Drop passes its negation to OnDropSlides.
        /// </summary>
        private bool _AdornerIsRightOrBottom = false;
        /// <summary>
        /// NaN coordinates serve as the "no point yet" marker for both drag points.
        /// </summary>
        private Point _DragStartPoint = _InvalidPoint;
        private Point _DragStartOffset = _InvalidPoint;
        private WindowBase _dragdropWindow;
        private Win32Wrapper.HookProc _MouseCallbackDelegate;
        private IntPtr _mouseHook;
        private static bool IsDragging { get; set; } = false;
        /// <summary>
        /// Static, so all instances share it: DragOver in a target pane reads the count set by the
        /// pane where the drag started; DragItemsCompleted sets it back to 0.
        /// </summary>
        private static int _draggedSlideCount = 0;
        private static Point _InvalidPoint = new Point(double.NaN, double.NaN);
        private DateTime _MouseLeftOn = DateTime.Now;
        /// <summary>
        /// Holds the accelerator registrations made in the constructor; VThumbnailPane_OnUnloaded
        /// clears it.
        /// </summary>
        private KeyboardAcceleratorHelper _kbAcceleratorListView;
        /// <summary>
        /// Every ReactiveUI subscription made in UserControl_Loaded goes here so
        /// CleanupRxDisposables can dispose them all on unload.
        /// </summary>
        private List<IDisposable> _rxDisposables = new List<IDisposable>();
        /// <summary>
        /// Thumbnail grids recorded by ThumbnailGrid_OnLoaded, each at most once, so their pointer
        /// and Loaded handlers can be detached on unload.
        /// </summary>
        private List<Grid> _cleanupGrids = new List<Grid>();

        public VThumbnailPane()
        {
            this.InitializeComponent();
            // Ctrl+A and Delete go only through the helper; the arrow keys are registered here and
            // again as control accelerators below.
            _kbAcceleratorListView = new KeyboardAcceleratorHelper(this);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.A, VirtualKeyModifiers.Control, true);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.Delete, VirtualKeyModifiers.None, true);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.Left, VirtualKeyModifiers.Shift, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.Right, VirtualKeyModifiers.Shift, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.Left, VirtualKeyModifiers.None, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.Right, VirtualKeyModifiers.None, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.Up, VirtualKeyModifiers.None, false);
            _kbAcceleratorListView.AddKeyboardAccelerator(VirtualKey.Down, VirtualKeyModifiers.None, false);

            // Each of these pairs becomes a KeyboardAccelerator on this control whose Invoked
            // event goes to KeyboardAccelerator_Invoked, where the navigation logic runs.
            var keysToAdd = new[] {
                (VirtualKey.Left, VirtualKeyModifiers.None),
                (VirtualKey.Right, VirtualKeyModifiers.None),
                (VirtualKey.Left, VirtualKeyModifiers.Shift),
                (VirtualKey.Right, VirtualKeyModifiers.Shift),
                (VirtualKey.Up, VirtualKeyModifiers.None),
                (VirtualKey.Down, VirtualKeyModifiers.None)
            };
            foreach (var (key, modifiers) in keysToAdd)
            {
                var accelerator = new Microsoft.UI.Xaml.Input.KeyboardAccelerator { Key = key, Modifiers = modifiers };
                accelerator.Invoked += KeyboardAccelerator_Invoked;
                KeyboardAccelerators.Add(accelerator);
            }
        }

        /// <summary>
        /// Returns the DataContext as VMThumbnailPane, or null when the DataContext is anything
        /// else.
        /// </summary>
        private VMThumbnailPane ViewModel
        {
            get
            {
                if (DataContext is VMThumbnailPane vm)
                {
                    return vm;
                }

                return null;
            }
        }

        /// <summary>
        /// Ctrl+A selects all slides and Delete runs the delete command. Left/Right either move the
        /// selection by one (slide sorter mode without Shift) or go through SimulateShiftArrow.
        /// Up/Down move by a whole row only in slide sorter mode. Any exception is logged, not
        /// rethrown.
        /// </summary>
        public void KeyboardAccelerator_Invoked(Microsoft.UI.Xaml.Input.KeyboardAccelerator sender, Microsoft.UI.Xaml.Input.KeyboardAcceleratorInvokedEventArgs args)
        {
            try
            {
                var modifiers = args.KeyboardAccelerator.Modifiers;
                // Bit tests, so extra modifiers held at the same time don't stop Ctrl or Shift
                // from being detected.
                bool ctrl = ((int)modifiers & (int)VirtualKeyModifiers.Control) == (int)VirtualKeyModifiers.Control;
                bool shift = ((int)modifiers & (int)VirtualKeyModifiers.Shift) == (int)VirtualKeyModifiers.Shift;

                if (ctrl && args.KeyboardAccelerator.Key == VirtualKey.A)
                {
                    ViewModel.SelectAllSlides();
                    args.Handled = true;
                }
                else if (!ctrl && args.KeyboardAccelerator.Key == VirtualKey.Delete)
                {
                    ViewModel.DeleteSlidesCommand.Execute(null);
                    args.Handled = true;
                }
                else
                {
                    switch (args.KeyboardAccelerator.Key)
                    {
                        case VirtualKey.Left:
                        case VirtualKey.Right:
                            if (ViewModel.VMClmPlayer.IsSlideSorterMode && !shift)
                            {
                                // Left moves to the previous slide and Right to the next;
                                // NavigateByOffset clamps at the list ends.
                                NavigateByOffset(args.KeyboardAccelerator.Key == VirtualKey.Left ? -1 : 1);
                            }
                            else
                            {
                                // Normal mode, or Shift+Left/Right
                                SimulateShiftArrow(args.KeyboardAccelerator.Key == VirtualKey.Left);
                            }
                            args.Handled = true;
                            break;
                        case VirtualKey.Up:
                        case VirtualKey.Down:
                            if (ViewModel.VMClmPlayer.IsSlideSorterMode)
                            {
                                // A row in the wrap panel holds `columns` items, so moving by that
                                // count reaches the same column one row up or down; with 4
                                // columns, Up from index 5 selects index 1.
                                int columns = GetColumnsPerRow();
                                NavigateByOffset(args.KeyboardAccelerator.Key == VirtualKey.Up ? -columns : columns);
                                args.Handled = true;
                            }
                            // Outside slide sorter mode Up/Down stay unhandled, which leaves them
                            // to the ListView's own key handling.
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // All subscriptions below are observed on RxApp.MainThreadScheduler because their
            // callbacks change UI elements.
            if (DataContext is VMThumbnailPane vm)
            {
                // Any add, remove or move in Thumbnails can change how wide the row of items is,
                // so the wrap panel alignment is recomputed.
                AddRxDisposable(
                    vm.Thumbnails.ToObservableChangeSet().ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => AdjustWrapPanel()));

                // Update the wrapPanel when the IsSlideSorterMode property changes
                AddRxDisposable(vm.WhenAnyValue<VMThumbnailPane, ClmSlideViewMode>(vm => vm.VMClmPlayer.ClmSlideViewMode).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
                {
                    AdjustWrapPanel();
                    // When switching back to normal mode, ensure focus so keyboard navigation works
                    if (ViewModel?.VMClmPlayer != null && !ViewModel.VMClmPlayer.IsPresenting)
                    {
                        // Focus is skipped while presenting.
                        lvSlides.Focus(FocusState.Keyboard);
                    }
                }));

                // Update the background transparency when the state changes
                AddRxDisposable(vm.WhenAnyValue(vm => vm.PresentState).ObserveOn(RxApp.MainThreadScheduler).Subscribe(UpdateBackgroundOpacity));
                // Update the availability of slide-level operations based on edit mode
                AddRxDisposable(vm.WhenAnyValue(vm => vm.VMClmPlayer.EditMode).ObserveOn(RxApp.MainThreadScheduler).Subscribe(UpdateSlidesMenuFlyout));
                // Also update slides edit actions while the edit mode change is pending
                AddRxDisposable(ServiceLocator.Current.GetInstance<IClmPlayerServiceCommon>().WhenAnyValue(x => x.IsEditModePending)
                    .ObserveOn(RxApp.MainThreadScheduler).Subscribe(isEditModePending => UpdateSlidesMenuFlyout(isEditModePending ? ClmPlayerEditMode.Edit : ClmPlayerEditMode.None)));

                // Removing the handler before adding it keeps InitDragDrop subscribed once, even
                // when Loaded fires again for the same control.
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CustomPresentationCacheClearedEvent>()?.Unsubscribe(InitDragDrop);
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CustomPresentationCacheClearedEvent>().Subscribe(InitDragDrop);
            }
        }

        /// <summary>
        /// Only ClmPlayerEditMode.None removes the slides context menu; every other mode attaches
        /// it.
        /// </summary>
        private void UpdateSlidesMenuFlyout(ClmPlayerEditMode editMode)
        {
            if (editMode == ClmPlayerEditMode.None)
            {
                DisableSlidesMenuFlyout();
                return;
            }

            EnableSlidesMenuFlyout();
        }

        /// <summary>
        /// Both handlers come off before the flyout is cleared, so the shared flyout held in
        /// Resources stops calling this pane's handlers once it is detached.
        /// </summary>
        private void DisableSlidesMenuFlyout()
        {
            if (lvSlides == null)
            {
                return;
            }

            if (lvSlides.ContextFlyout != null)
            {
                lvSlides.ContextFlyout.Opening -= MenuFlyout_Opening;
                lvSlides.ContextFlyout.Closing -= MenuFlyout_Closing;
                lvSlides.ContextFlyout = null;
            }
        }

        private void EnableSlidesMenuFlyout()
        {
            if (lvSlides == null)
            {
                return;
            }

            // The -= before each += keeps one Opening and one Closing subscription on the resource
            // flyout, even if an earlier enable left handlers on it.
            if (lvSlides.ContextFlyout == null)
            {
                lvSlides.ContextFlyout = (MenuFlyout)Resources["SlidesMenuFlyout"];
                lvSlides.ContextFlyout.Opening -= MenuFlyout_Opening;
                lvSlides.ContextFlyout.Closing -= MenuFlyout_Closing;
                lvSlides.ContextFlyout.Opening += MenuFlyout_Opening;
                lvSlides.ContextFlyout.Closing += MenuFlyout_Closing;
            }
        }

        /// <summary>
        /// The background is fully opaque in the Present state and 85% opaque in every other state.
        /// </summary>
        private void UpdateBackgroundOpacity(ClmPresentState presentState)
        {
            if (presentState == ClmPresentState.Present)
            {
                mainGrid.Background.Opacity = 1;
            }
            else
            {
                mainGrid.Background.Opacity = .85;
            }
        }

        #region event handlers
        /// <summary>
        /// Sets the hover flag on the thumbnail's view model; Thumbnail_MouseLeave clears it again.
        /// </summary>
        private void Thumbnail_MouseEnter(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                if (sender is Grid g)
                {
                    if (g.DataContext is VMThumbnail thumbnail)
                    {
                        thumbnail.IsHovering = true;
                    }
                }
            }
            catch(Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        private void Thumbnail_MouseLeave(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                if (sender is Grid g)
                {
                    if (g.DataContext is VMThumbnail thumbnail)
                    {
                        thumbnail.IsHovering = false;
                    }
                }
            }
            catch(Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        /// <summary>
        /// Hands the realized ListView to the view model before drag-and-drop setup.
        /// </summary>
        private void thumbListView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is VMThumbnailPane vm)
                {
                    vm.ThumbListView = sender as ListView;
                    InitDragDrop();
                }
            }
            catch (Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        /// <summary>
        /// The element that receives the keyboard accelerators.
        /// </summary>
        public UIElement KeyboardAcceleratorTarget => lvSlides;

        /// <summary>
        /// The scrollbar grows to its expanded width while the pointer is over the list;
        /// ListView_MouseLeave narrows it again.
        /// </summary>
        private void ListView_MouseEnter(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                ViewModel.ScrollBarThumbWidth = ConstantsClm.SCROLLBAR_EXPANDED_WIDTH;
            }
            catch (Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        private void ListView_MouseLeave(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                ViewModel.ScrollBarThumbWidth = ConstantsClm.SCROLLBAR_COLLAPSED_WIDTH;
            }
            catch (Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        /// <summary>
        /// Only the first newly added item is scrolled to; a change that only removes items does
        /// not scroll.
        /// </summary>
        private void lvSlides_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Ensure the selected item is displayed in the ListView by scrolling the item into view
                if (e.AddedItems.FirstOrDefault() is object selectedObject)
                {
                    lvSlides.ScrollIntoView(selectedObject);
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        /// <summary>
        /// Only width changes resize the thumbnails, so changes in height alone cause no
        /// recalculation.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width != e.PreviousSize.Width && this.ViewModel != null)
                {
                    this.ViewModel.UpdateThumbSize(e.NewSize.Width);
                }
            }
            catch (Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        /// <summary>
        /// A plain click reports the clicked thumbnail to the view model.
        /// </summary>
        private void ImageGrid_OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                // Ctrl or Shift clicks are left to the ListView's own selection handling
                if ((Keyboard.GetModifierKeys() & (VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift)) != 0)
                {
                    return;
                }

                if (sender is FrameworkElement fe && fe.DataContext is VMThumbnail thumbnail)
                {
                    this.ViewModel.OnThumbnailClick(thumbnail);
                }
            }
            catch (Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        private void InitDragDrop()
        {
        }

        /// <summary>
        /// Finds the thumbnail under `point`. Elements hit there are walked up their parents, as
        /// long as the DataContext stays a VMThumbnail, until one named mainBorder is reached. With
        /// findNearest it then probes in 50-unit steps to the left, to the right and downward, and
        /// at last falls back to the last item. Returns false when the list is empty.
        /// </summary>
        private bool TryGetVMThumbnail(Point point, bool findNearest, out VMThumbnail vmThumbnail)
        {
            bool foundThumbnail = false;
            vmThumbnail = null;
            // Reset on every call, recursive probes included, so it is true only if a step below
            // sets it.
            _AdornerIsRightOrBottom = false;
            string mainBorderName = "mainBorder";

            if (lvSlides != null && lvSlides.Items.Count > 0)
            {
                // Could be one of many visual element types
                foreach (var uiElement in VisualTreeHelper.FindElementsInHostCoordinates(point, lvSlides))
                {
                    if (uiElement is FrameworkElement fe)
                    {
                        // Try to locate both the dragged element and the VMThumbnail
                        FrameworkElement parent = fe;
                        VMThumbnail parentContext = parent?.DataContext as VMThumbnail;

                        // We need to locate the mainBorder element, but it might
                        // come upto the parent chain through multiple objects
                        if (parentContext != null)
                        {
                            // Stops at the element named mainBorder, or at the first parent whose
                            // DataContext is no longer a thumbnail; only reaching mainBorder
                            // counts as a hit.
                            while (parent?.Name != mainBorderName
                                && parent.DataContext is VMThumbnail)
                            {
                                parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
                            }

                            if (parent?.Name == mainBorderName)
                            {
                                // The view model taken from the first element hit is returned, not
                                // the DataContext of the border.
                                vmThumbnail = parentContext;
                                foundThumbnail = true;
                                break;
                            }
                        }
                    }
                }

                if (!foundThumbnail && findNearest)
                {
                    // First directly searching by going from the cursor position to the left
                    Point searchPoint = new Point(point.X - 50, point.Y);
                    // A hit found left of the cursor means the drop goes after that item, so the
                    // flag is set after the probe; each probe call resets it to false first.
                    // Cursor at x=130 with an item hit at x=80 gives that item with the indicator
                    // on its right or bottom.
                    while (searchPoint.X > 0 && !foundThumbnail)
                    {
                        foundThumbnail = TryGetVMThumbnail(searchPoint, false, out vmThumbnail);
                        searchPoint = new Point(searchPoint.X - 50, searchPoint.Y);
                        _AdornerIsRightOrBottom = foundThumbnail;
                    }
                    if (!foundThumbnail)
                    {
                        // Next searching by going from the cursor position to the right
                        searchPoint = new Point(point.X + 50, point.Y);
                        // Hits found to the right leave the flag false, so the indicator goes
                        // before that item.
                        while (searchPoint.X < lvSlides.ActualWidth && !foundThumbnail)
                        {
                            foundThumbnail = TryGetVMThumbnail(searchPoint, false, out vmThumbnail);
                            searchPoint = new Point(searchPoint.X + 50, searchPoint.Y);
                        }
                    }
                    if (!foundThumbnail)
                    {
                        // Next searching by going from the cursor position down
                        searchPoint = new Point(point.X, point.Y + 50);
                        // The downward search also leaves the flag false, so the indicator goes
                        // before the item found.
                        while (searchPoint.Y < lvSlides.ActualHeight && !foundThumbnail)
                        {
                            foundThumbnail = TryGetVMThumbnail(searchPoint, false, out vmThumbnail);
                            searchPoint = new Point(searchPoint.X, searchPoint.Y + 50);
                        }
                    }
                    if (!foundThumbnail)
                    {
                        // If all else fails, just return the last item in the ListView.
                        if (lvSlides.ItemContainerGenerator.ContainerFromItem(lvSlides.Items[lvSlides.Items.Count - 1]) is FrameworkElement fe)
                        {
                            vmThumbnail = (VMThumbnail)fe.DataContext;
                            _AdornerIsRightOrBottom = true;
                            foundThumbnail = true;
                        }
                    }
                }
            }
            return foundThumbnail;
        }

        /// <summary>
        /// Clears the target flag and drops the reference; callers run RemoveDropAdorner first,
        /// since that step needs the reference to reset the indicator.
        /// </summary>
        private void ClearCurrentDropTarget()
        {
            if(_CurrentDropThumbnailVM != null)
            {
                _CurrentDropThumbnailVM.DropTarget = false;
                _CurrentDropThumbnailVM = null;
            }
        }

        /// <summary>
        /// Shows the indicator on the current target, on the side chosen by
        /// _AdornerIsRightOrBottom; does nothing when no target is set.
        /// </summary>
        private void AddDropAdorner()
        {
            if (_CurrentDropThumbnailVM != null)
            {
                _CurrentDropThumbnailVM.DropIndicator = DropIndicatorPosition.None;
                if (_AdornerIsRightOrBottom)
                {
                    _CurrentDropThumbnailVM.DropIndicator = GetDownOrRightDirection();
                }
                else
                {
                    _CurrentDropThumbnailVM.DropIndicator = GetUpOrLeftDirection();
                }
            }
        }

        private void RemoveDropAdorner()
        {
            try
            {
                if (_CurrentDropThumbnailVM != null)
                {
                    _CurrentDropThumbnailVM.DropIndicator = DropIndicatorPosition.None;
                }
            }
            catch (Exception exception)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
            }
        }

        /// <summary>
        /// Left while the preview pane is hidden, Top while it is visible.
        /// </summary>
        private DropIndicatorPosition GetUpOrLeftDirection()
        {
            if (!this.ViewModel.IsPreviewPaneVisible)
            {
                return DropIndicatorPosition.Left;
            }
            return DropIndicatorPosition.Top;
        }

        /// <summary>
        /// Right while the preview pane is hidden, Bottom while it is visible.
        /// </summary>
        private DropIndicatorPosition GetDownOrRightDirection()
        {
            if (!this.ViewModel.IsPreviewPaneVisible)
            {
                return DropIndicatorPosition.Right;
            }
            return DropIndicatorPosition.Bottom;
        }

        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustWrapPanel();
        }

        private void WrapPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is meant to be attached only to the items panel; any other sender
            // throws.
            if (sender is CommunityToolkit.WinUI.Controls.WrapPanel wrapPanel)
            {
                _WrapPanel = wrapPanel;
            }
            else
            {
                throw new Exception("Expecting WrapPanel");
            }
        }

        /// <summary>
        /// In slide sorter mode the panel is centered once the first item's width times the item
        /// count reaches the list width, else left-aligned. With items 200 wide in a 900-wide list,
        /// 5 items (1000) center and 4 items (800) stay left. In normal mode the panel is always
        /// left-aligned.
        /// </summary>
        private void AdjustWrapPanel()
        {
            if (_WrapPanel != null && DataContext is VMThumbnailPane vm)
            {
                if (lvSlides?.Items.Count > 0)
                {
                    if (this.ViewModel.VMClmPlayer.IsSlideSorterMode)
                    {
                        // Before the first container is realized and measured, the current
                        // alignment is left as it is.
                        if (lvSlides.ItemContainerGenerator.ContainerFromIndex(0) is FrameworkElement container && container.ActualWidth > 0)
                        {
                            _WrapPanel.HorizontalAlignment = container.ActualWidth * this.ViewModel.Thumbnails.Count >= lvSlides.ActualWidth ? HorizontalAlignment.Center : HorizontalAlignment.Left;
                        }
                    }
                    else
                    {
                        _WrapPanel.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                }
            }
        }

        /// <summary>
        /// Panel width divided by item width, rounded down and never below 1: a 950-wide panel with
        /// 200-wide items gives 4 columns. The width comes from the first realized container, else
        /// from the first thumbnail's ThumbWidth.
        /// </summary>
        private int GetColumnsPerRow()
        {
            if (_WrapPanel == null || lvSlides.Items.Count == 0 || this.ViewModel == null)
            {
                return 1;
            }

            double itemWidth = 0;

            // Try to get actual width from container
            if (lvSlides.ItemContainerGenerator.ContainerFromIndex(0) is FrameworkElement container && container.ActualWidth > 0)
            {
                itemWidth = container.ActualWidth;
            }
            else if (this.ViewModel.Thumbnails.Count > 0)
            {
                // Estimate using the VM's thumbnail width
                itemWidth = this.ViewModel.Thumbnails[0].ThumbWidth;
            }

            if (itemWidth <= 0)
            {
                return 1;
            }

            return Math.Max(1, (int)(_WrapPanel.ActualWidth / itemWidth));
        }

        /// <summary>
        /// Moves the selection by `offset`, treating no selection as index 0 and clamping to the
        /// list. With 10 items, index 8 plus 4 gives 12, clamped to 9.
        /// </summary>
        private void NavigateByOffset(int offset)
        {
            if (lvSlides.Items.Count == 0)
            {
                return;
            }

            // Focus moves to the list first so the following arrow keys keep reaching it.
            lvSlides.Focus(FocusState.Keyboard);
            int currentIndex = lvSlides.SelectedIndex < 0 ? 0 : lvSlides.SelectedIndex;
            int newIndex = Math.Clamp(currentIndex + offset, 0, lvSlides.Items.Count - 1);

            if (newIndex != currentIndex)
            {
                // Changing SelectedIndex raises lvSlides_SelectionChanged, which scrolls the new
                // item into view.
                lvSlides.SelectedIndex = newIndex;
            }
        }
        #endregion

        #region thumbnail events

        private void ThumbnailGrid_MouseDown(object sender, PointerRoutedEventArgs e)
        {
            // Ignore Ctrl+Click when multi-selection is not allowed
            if (!ViewModel.AllowMultiSelection && Keyboard.GetModifierKeys() == VirtualKeyModifiers.Control)
            {
                // The check is for Control alone; Ctrl+Shift doesn't match it.
                e.Handled = true;
            }
        }
        #endregion

        #region Drag and drop

        /// <summary>
        /// When the view model disallows the context menu, the flyout is detached and the request
        /// is marked handled, so no menu appears.
        /// </summary>
        private void LvSlides_OnContextRequested(UIElement sender, ContextRequestedEventArgs args)
        {
            if (this.ViewModel.IsContextMenuEnabled)
            {
                EnableSlidesMenuFlyout();
            }
            else
            {
                DisableSlidesMenuFlyout();
                args.Handled = true;
            }
        }

        /// <summary>
        /// Cancels a drag that has no items. Otherwise it serializes the presentation id and the
        /// slides into the data package and flags each dragged thumbnail. Copy and Move are both
        /// offered; the DragOver of the target pane picks one.
        /// </summary>
        private void lvSlides_DragItemsStarting(object sender, DragItemsStartingEventArgs e)
        {
            try
            {
                if (e != null && e.Items?.Count == 0)
                {
                    e.Cancel = true;
                    return;
                }
                var slideData = new SlideData();
                foreach (var item in e.Items)
                {
                    var thumbnail = item as VMThumbnail;
                    slideData._slides.Add(thumbnail.Slide);
                    thumbnail.IsBeingDragged = true;
                }
                slideData._presentationId = this.ViewModel.PresentationId;
                // Kept in the static field so a target pane can tell whether all of its own slides
                // are being dragged.
                _draggedSlideCount = slideData._slides.Count;
                // One format carries the JSON of SlideData and the other carries the source
                // presentation id alone, which DragOver reads without parsing the slide list.
                e.Data.SetData("AA2282AA-30FF-46B8-83C1-BEB38BBEBA52", JsonConvert.SerializeObject(slideData));
                e.Data.SetData("CC80A0CB-05BC-4BC5-92E8-CE61CD8D60EE", this.ViewModel.PresentationId);

                e.Data.RequestedOperation = global::Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy | global::Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Json.NET serializes public fields by default, so these two fields make up the JSON
        /// payload that lvSlides_Drop turns back into a SlideData.
        /// </summary>
        private class SlideData
        {
            public string _presentationId;
            public List<LogicalPresentationSlide> _slides = new List<LogicalPresentationSlide>();
        }
        /// <summary>
        /// Ends a drag in the source pane: resets the shared count, removes the indicator before
        /// clearing the target, and clears each item's dragged flag.
        /// </summary>
        private void lvSlides_DragItemsCompleted(ListViewBase sender, DragItemsCompletedEventArgs args)
        {
            _draggedSlideCount = 0;
            RemoveDropAdorner();
            ClearCurrentDropTarget();
            foreach (var item in args.Items)
            {
                if (item is VMThumbnail thumbnail)
                {
                    thumbnail.IsBeingDragged = false;
                }
            }
        }

        /// <summary>
        /// Runs on every drag move: auto-scrolls, chooses the accepted operation and moves the drop
        /// indicator. A drag counts as a slide drag only when the view model allows drops and both
        /// data formats are present. The same presentation means Move, a training presentation
        /// means None with the glyph shown, and any other presentation means Copy.
        /// </summary>
        private async void lvSlides_DragOver(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        {
            try
            {
                PreviewDragOver(sender, e);

                bool isSlideDrag = this.ViewModel.AllowDrop
                    && e.DataView.Contains("AA2282AA-30FF-46B8-83C1-BEB38BBEBA52")
                    && e.DataView.Contains("CC80A0CB-05BC-4BC5-92E8-CE61CD8D60EE");

                var dragUIOverride = e.DragUIOverride;
                dragUIOverride.IsCaptionVisible = false;
                dragUIOverride.IsGlyphVisible = false;

                bool slidesBelongToSameBundle = false;
                if (isSlideDrag)
                {
                    string presentationId = await e.DataView.GetTextAsync("CC80A0CB-05BC-4BC5-92E8-CE61CD8D60EE");
                    if (presentationId.Equals(this.ViewModel.PresentationId))
                    {
                        // True when at least as many slides are dragged as this list holds, so
                        // every slide is in the drag and no drop spot is marked; 3 dragged from a
                        // 3-item list gives true.
                        slidesBelongToSameBundle = (_draggedSlideCount > 0) && (_draggedSlideCount >= lvSlides.Items.Count);
                        e.AcceptedOperation = global::Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
                    }
                    else if (this.ViewModel.IsPresentationTraining(presentationId))
                    {
                        e.AcceptedOperation = global::Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
                        dragUIOverride.IsGlyphVisible = true;
                    }
                    else
                    {
                        e.AcceptedOperation = global::Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy;
                    }
                }
                else
                {
                    e.AcceptedOperation = global::Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
                }

                try
                {
                    _MouseLeftOn = DateTime.MaxValue;
                    if (slidesBelongToSameBundle)
                    {
                        RemoveDropAdorner();
                        ClearCurrentDropTarget();
                    }
                    else if (isSlideDrag)
                    {
                        var oldValue = _AdornerIsRightOrBottom;
                        VMThumbnail vmThumbnail;
                        if (TryGetVMThumbnail(GetCursorDropPosition(), true, out vmThumbnail))
                        {
                            // The indicator is rebuilt only when the target thumbnail or its side
                            // changes, not on every DragOver event.
                            if (vmThumbnail != _CurrentDropThumbnailVM || oldValue != _AdornerIsRightOrBottom)
                            {
                                if (_CurrentDropThumbnailVM != null)
                                {
                                    RemoveDropAdorner();
                                    ClearCurrentDropTarget();
                                }
                                // Don't allow dropping a selected slide at the same place (on itself).
                                if (vmThumbnail != _DragStartThumbnailVM)
                                {
                                    _CurrentDropThumbnailVM = vmThumbnail;
                                    _CurrentDropThumbnailVM.DropTarget = true;
                                    AddDropAdorner();
                                }
                            }
                        }
                        else
                        {
                            // No thumbnail found (empty list), so any indicator still shown is
                            // removed.
                            RemoveDropAdorner();
                            ClearCurrentDropTarget();
                        }
                    }
                }
                catch (Exception exception)
                {
                    ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
                }
            }
            catch(Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        /// <summary>
        /// Scrolls the list while the cursor is within 60 units of its top or bottom edge, 20 units
        /// per DragOver event, so the scroll speed follows how often that event is raised. With a
        /// host 500 high, y=470 is past 440 and scrolls down.
        /// </summary>
        private void PreviewDragOver(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        {
            try
            {
                if (sender is not FrameworkElement host)
                {
                    return;
                }

                // Without a ScrollViewer inside the host there is nothing to scroll.
                var scrollViewer = host.GetFirstVisualChild<ScrollViewer>();
                if (scrollViewer == null)
                {
                    return;
                }

                const double scrollSpeed = 20d;
                const double edgeThreshold = 60d;
                double y = e.GetPosition(host).Y;

                if (y < edgeThreshold)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollSpeed);
                }
                else if (y > host.ActualHeight - edgeThreshold)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollSpeed);
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        /// <summary>
        /// Takes part only in drops carrying the slide-data format. It needs a drop target from
        /// DragOver, or an empty list, where the target is null. The JSON is deserialized and
        /// passed to OnDropSlides with the target and true when the indicator is on the top or left
        /// side.
        /// </summary>
        private async void lvSlides_Drop(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        {
            try
            {
                if (e.DataView.Contains("AA2282AA-30FF-46B8-83C1-BEB38BBEBA52"))
                {
                    try
                    {
                        if (_CurrentDropThumbnailVM != null || lvSlides.Items.Count == 0)
                        {
                            // Make it a promise so that we complete after the final rendering
                            var def = e.GetDeferral();
                            try
                            {
                                if (await e.DataView.GetDataAsync("AA2282AA-30FF-46B8-83C1-BEB38BBEBA52") is string slideJsonString)
                                {
                                    var slideData = JsonConvert.DeserializeObject<SlideData>(slideJsonString);
                                    this.ViewModel.OnDropSlides(slideData._presentationId, _CurrentDropThumbnailVM, slideData._slides, !_AdornerIsRightOrBottom);
                                }
                            }
                            finally
                            {
                                def.Complete();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        ServiceLocator.Current.GetInstance<ILogWrapper>().Error(exception);
                    }
                }
            }
            catch(Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
            }
        }

        /// <summary>
        /// Reads the cursor in screen pixels, converts it to the parent window's client area, then
        /// divides by the window's DPI scale to get XAML units. At scale 1.5, client point (300,
        /// 150) becomes (200, 100); the int casts drop fractions.
        /// </summary>
        private Point GetCursorDropPosition()
        {
            var wnd = this.ViewModel.VMClmPlayer.ParentWindow;
            var dpiScale = DisplayFunctions.Display.GetWindowDPIScale(wnd.WindowHandle);

            var pos = default(Win32Wrapper.Win32Point);
            Win32Wrapper.GetCursorPos(ref pos);
            Win32Wrapper.ScreenToClient(wnd.WindowHandle, ref pos);
            pos.X = (int)(pos.X / dpiScale.DpiScaleX);
            pos.Y = (int)(pos.Y / dpiScale.DpiScaleY);

            return new Point(pos.X, pos.Y);
        }
        #endregion

        #region Slides menu flyout
        // This code is same as TocTree popup menu. Any changes to this needs to replicated to TocTree as well
        private void MenuFlyout_Opening(object sender, object e)
        {
            // Items are rebuilt on every opening, so labels and enabled states match the view
            // model at that moment; MenuFlyout_Closing empties them again.
            MenuFlyout flyout = (MenuFlyout)sender;
            if(flyout != null)
            {
                flyout.Items.Clear();
                // Without Decks in 4.0 platform, cut is not available in ViewMode
                if (this.ViewModel.IsCutSlidesVisible)
                {
                    // Items from CreateMenuFlyoutItem carry a keyboard accelerator with the
                    // matching shortcut; the hide and show items below are built without one.
                    flyout.Items.Add(CreateMenuFlyoutItem(this.ViewModel.CutSlidesLabel, this.ViewModel.IsCutSlidesAvailable, this.ViewModel.CutSlidesCommand, VirtualKeyModifiers.Control, VirtualKey.X));
                }
                flyout.Items.Add(CreateMenuFlyoutItem(this.ViewModel.CopySlidesLabel, this.ViewModel.IsCopySlidesAvailable, this.ViewModel.CopySlidesCommand, VirtualKeyModifiers.Control, VirtualKey.C));
                // Without Decks in 4.0 platform, paste is not available in ViewMode
                if (this.ViewModel.IsPasteSlidesVisible)
                {
                    flyout.Items.Add(CreateMenuFlyoutItem(this.ViewModel.PasteSlidesLabel, this.ViewModel.IsPasteSlidesAvailable, this.ViewModel.PasteSlidesCommand, VirtualKeyModifiers.Control, VirtualKey.V));
                }
                flyout.Items.Add(CreateMenuFlyoutItem(this.ViewModel.SelectAllSlidesLabel, this.ViewModel.IsSelectAllSlidesAvailable, this.ViewModel.SelectAllSlidesCommand, VirtualKeyModifiers.Control, VirtualKey.A));
                if (this.ViewModel.IsDeleteSlidesVisible)
                {
                    flyout.Items.Add(new MenuFlyoutSeparator());
                    flyout.Items.Add(CreateMenuFlyoutItem(this.ViewModel.DeleteSlidesLabel, this.ViewModel.IsDeleteSlidesAvailable, this.ViewModel.DeleteSlidesCommand, VirtualKeyModifiers.None, VirtualKey.Delete));
                }
                // A separator is added only when at least one of hide or show is visible, keeping
                // the menu free of a trailing separator.
                if (this.ViewModel.IsHideSlideVisible || this.ViewModel.IsShowSlideVisible)
                {
                    flyout.Items.Add(new MenuFlyoutSeparator());
                    if (this.ViewModel.IsHideSlideVisible)
                    {
                        flyout.Items.Add(new MenuFlyoutItem
                        {
                            Text = this.ViewModel.HideSlideLabel,
                            Command = ViewModel.HideSlideCommand,
                            IsEnabled = this.ViewModel.IsHideSlideAvailable,

                        });
                    }
                    if (this.ViewModel.IsShowSlideVisible)
                    {
                        flyout.Items.Add(new MenuFlyoutItem
                        {
                            Text = this.ViewModel.ShowSlideLabel,
                            Command = ViewModel.ShowSlideCommand,
                            IsEnabled = this.ViewModel.IsShowSlideAvailable
                        });
                    }
                }
            }
        }

        private void MenuFlyout_Closing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
        {
            // Each item's accelerators are cleared before the items are removed, so they don't
            // stay attached while the menu is closed.
            MenuFlyout flyout = (MenuFlyout)sender;
            if (flyout != null)
            {
                foreach(var item in flyout.Items.OfType<MenuFlyoutItem>())
                {
                    item.KeyboardAccelerators.Clear();
                }
                flyout.Items.Clear();
            }
        }

        /// <summary>
        /// Builds one menu item bound to `command`, with `isEnabled` applied directly rather than
        /// taken from the command, plus one accelerator for the shortcut key.
        /// </summary>
        private MenuFlyoutItem CreateMenuFlyoutItem(string text, bool isEnabled, System.Windows.Input.ICommand command, VirtualKeyModifiers modifiers, VirtualKey key)
        {
            var item = new MenuFlyoutItem()
            {
                Text = text,
                Command = command,
                IsEnabled = isEnabled,
            };
            var accelerator = new Microsoft.UI.Xaml.Input.KeyboardAccelerator { Modifiers = modifiers, Key = key };
            item.KeyboardAccelerators.Add(accelerator);

            return item;
        }
        #endregion

        /// <summary>
        /// Detaches every handler this control wired, removes the slides menu flyout, unhooks all
        /// recorded thumbnail grids and disposes the Rx subscriptions.
        /// </summary>
        private void VThumbnailPane_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= UserControl_Loaded;
            Unloaded -= VThumbnailPane_OnUnloaded;

            // Clears the registrations made in the constructor.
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
            lvSlides.DragItemsStarting -= lvSlides_DragItemsStarting;
            lvSlides.DragItemsCompleted -= lvSlides_DragItemsCompleted;
            lvSlides.DragOver -= lvSlides_DragOver;
            lvSlides.Drop -= lvSlides_Drop;
            lvSlides.PointerEntered -= ListView_MouseEnter;
            lvSlides.PointerExited -= ListView_MouseLeave;

            // Also takes the Opening and Closing handlers off the shared resource flyout.
            DisableSlidesMenuFlyout();

            // Only grids that raised Loaded were recorded, so only those are unhooked here.
            foreach(var grid in _cleanupGrids)
            {
                grid.Loaded -= ThumbnailGrid_OnLoaded;
                grid.PointerEntered -= Thumbnail_MouseEnter;
                grid.PointerExited -= Thumbnail_MouseLeave;
                grid.PointerPressed -= ThumbnailGrid_MouseDown;
            }
            _cleanupGrids.Clear();
            CleanupRxDisposables();
        }

        /// <summary>
        /// Registers a subscription for disposal in CleanupRxDisposables.
        /// </summary>
        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        /// <summary>
        /// Disposes every stored subscription, then empties the list so a second call disposes
        /// nothing twice.
        /// </summary>
        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x => x.Dispose());
            _rxDisposables.Clear();
        }

        /// <summary>
        /// Item containers can load again when they are reused, so the Contains check keeps each
        /// grid in the list once.
        /// </summary>
        private void ThumbnailGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Grid grid)
            {
                if (!_cleanupGrids.Contains(grid))
                {
                    _cleanupGrids.Add(grid);
                }
            }
        }

        /// <summary>
        /// Sends a key-down and a key-up of the Up key when isLeftArrow is true and of the Down key
        /// otherwise. Focus goes to the list first so the injected keys reach it; SendInput gets
        /// the two inputs and the INPUT struct size.
        /// </summary>
        public void SimulateShiftArrow(bool isLeftArrow)
        {
            var wVk = (isLeftArrow) ? Win32Wrapper.VirtualKeyShort.UP : Win32Wrapper.VirtualKeyShort.DOWN;
            Win32Wrapper.INPUT[] inputs = new Win32Wrapper.INPUT[2];
            CreateKeybdInput(ref inputs[0], wVk, default);
            CreateKeybdInput(ref inputs[1], wVk, Win32Wrapper.KEYEVENTF.KEYUP);

            // Ensure ListView has focus before sending input
            lvSlides?.Focus(FocusState.Keyboard);
            Win32Wrapper.SendInput((uint)inputs.Count(), inputs, Marshal.SizeOf(typeof(Win32Wrapper.INPUT)));
        }

        /// <summary>
        /// Fills one keyboard INPUT: scan code 0 and time 0, so the system stamps the event itself,
        /// and `flag` chooses key-down (the default value) or key-up.
        /// </summary>
        private static void CreateKeybdInput(ref Win32Wrapper.INPUT inp, Win32Wrapper.VirtualKeyShort wVK, Win32Wrapper.KEYEVENTF flag)
        {
            inp.type = Win32Wrapper.InputType.KEYBOARD;
            inp.U.ki = new Win32Wrapper.KEYBDINPUT()
            {
                wVk = wVK,
                wScan = 0,
                time = 0,
                dwExtraInfo = UIntPtr.Zero,
                dwFlags = flag
            };
        }

        #region dependency properties

        public bool IsLightTheme
        {
            get { return (bool)GetValue(IsLightThemeProperty); }
            set { SetValue(IsLightThemeProperty, value); }
        }

        /// <summary>
        /// Registered with a default of false.
        /// </summary>
        public static readonly DependencyProperty IsLightThemeProperty =
            DependencyProperty.Register("IsLightTheme", typeof(bool), typeof(VThumbnailPane), new PropertyMetadata(false));
        #endregion

        /// <summary>
        /// Keeps the sibling text block named "DecriptionTextBlock" exactly as wide as the image
        /// grid.
        /// </summary>
        private void ImageGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is Grid grid &&
                grid.Parent is Grid parentGrid &&
                parentGrid.FindChildByName("DecriptionTextBlock") is TextBlock descriptionTextBlock)
            {
                descriptionTextBlock.Width = grid.ActualWidth;
            }
        }

        /// <summary>
        /// Sizes the normal-mode image to the grid width minus the first column's width and a fixed
        /// 55, at a 4:3 ratio. A grid 400 wide with a 60-wide column gives 285 by 213.75.
        /// </summary>
        private void ThumbnailGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is Grid grid &&
                grid.DataContext is VMThumbnail vm &&
                grid.FindChildByName("NormalModeThumbnail") is Image image)
            {
                image.Width = grid.ActualWidth - vm.ThumbColumn0Width.Value - 55;
                image.Height = image.Width * 3 / 4;
            }
        }

        /// <summary>
        /// A double tap on a thumbnail presents that slide in full screen.
        /// </summary>
        private void SlideThumbnail_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is VMThumbnail thumbNailvm)
            {
                thumbNailvm.PresentInFullScreen();
            }
        }

        /// <summary>
        /// Right-clicking a thumbnail selects it only when at most one slide is selected, so a
        /// multi-selection stays for the menu to act on. The copy/paste state is refreshed before
        /// the menu is built. The flyout is hidden and shown again at the pointer so it opens at
        /// the new spot, and the event is marked handled.
        /// </summary>
        private void lvSlides_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement fe && 
                fe.DataContext is VMThumbnail thumbnailFromContext)
            {
                if ((this.ViewModel?.Thumbnails?.Count(t => t.IsSelected) ?? 0) <= 1)
                {
                    lvSlides.SelectedItem = thumbnailFromContext;
                }
            }
            this.ViewModel.UpdateCopyPasteState();

            if (this.ViewModel.IsContextMenuEnabled)
            {
                EnableSlidesMenuFlyout();
            }

            if (lvSlides.ContextFlyout is { } flyout)
            {
                flyout.Hide();
                flyout.ShowAt(lvSlides, new FlyoutShowOptions { Position = e.GetPosition(lvSlides) });
            }

            e.Handled = true;
        }

        /// <summary>
        /// Gives the list focus with FocusState.Pointer.
        /// </summary>
        public void FocusThumbnails()
        {
            lvSlides?.Focus(FocusState.Pointer);
        }
    }
}
