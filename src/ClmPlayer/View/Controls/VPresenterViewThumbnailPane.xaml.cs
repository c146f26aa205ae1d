/*
 * Keeps a horizontal thumbnail strip of slides in step with its view model: the WrapPanel that
 * hosts the thumbnails is left-aligned, sized to the first thumbnail's height and given auto width
 * whenever the thumbnail collection or the panel's size changes. Pointer hover is forwarded to
 * each thumbnail view model and to the view model's scrollbar thumb width, Left/Right keys go to
 * slide navigation, and a right-click offers a hide-slide menu item. AdjustAlignment needs both
 * the ScrollViewer found on UserControl_Loaded and the panel captured in WrapPanel_Loaded, so both
 * call it and it only acts once both exist. Thumbnail grids register themselves in _cleanupGrids
 * as they load, so the Unloaded handler can detach their pointer handlers along with the list and
 * panel handlers before dropping the view model.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using CommunityToolkit.WinUI.Controls;
using CommonServiceLocator;
using ClmPlayer.ViewModel;
using ClmPlayer.Metadata;
using DynamicData.Binding;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using System.Reactive.Linq;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.DisplayFunctions;
using Tortenex.CrmDesktop.Views.Features;
using Windows.System;
using Microsoft.Win32;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;

namespace ClmPlayer.View.Controls
{
    public partial class VPresenterViewThumbnailPane : VPresenterViewThumbnailPaneBase
    {
        /// <summary>
        /// Captured only in WrapPanel_Loaded and cleared on unload; every method that touches it
        /// checks for null first.
        /// </summary>
        private WrapPanel _WrapPanel;
        /// <summary>
        /// The ScrollViewer inside lvSlides, looked up on Loaded once the list has its visual tree.
        /// </summary>
        private ScrollViewer _scrollViewer;

        //hold grid cleanup calls
        private List<Grid> _cleanupGrids = new List<Grid>();

        public VPresenterViewThumbnailPane()
        {
            InitializeComponent();

            // The subscription is tied to activation, so deactivating the view disposes it and
            // collection changes stop resizing the panel.
            this.WhenActivated(disposables =>
                {
                    // if vm is null, set it to datacontext
                    if (ViewModel == null && DataContext != null)
                    {
                        // A direct cast, so a DataContext of any other type throws
                        // InvalidCastException here.
                        ViewModel = (VMPresenterViewThumbnailPane)DataContext;
                    }

                    // when thumbnails are added / removed, adjust wrappanel sizes
                    var sub = ViewModel.Thumbnails.ToObservableChangeSet().ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(notUsed => AdjustWrapPanel());
                    // ObserveOn above moves each change notification to the UI thread, because
                    // AdjustWrapPanel sets layout properties on the panel.
                    sub.DisposeWith(disposables);
                });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // A null DataContext passes this cast and leaves ViewModel null, so the check below
            // throws for it; a DataContext of another type already fails at the cast.
            ViewModel = (VMPresenterViewThumbnailPane)this.DataContext;
            _scrollViewer = lvSlides.GetVisualChildByType<ScrollViewer>();
            AdjustAlignment();

            if (!(this.DataContext is VMPresenterViewThumbnailPane))
            {
                throw new Exception("Expecting VMPresenterViewThumbnailPane.");
            }
        }

        private void IsHorizontallyAlignedChanged()
        {
            AdjustAlignment();
        }

        private void AdjustAlignment()
        {
            // Both Loaded handlers call this, and whichever of them runs second does the work.
            if (_scrollViewer == null || _WrapPanel == null)
            {
                return;
            }

            // Only horizontal scrolling is offered, since the thumbnails run in a single row.
            _scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // Removing before adding keeps exactly one subscription, even though this method runs
            // more than once.
            lvSlides.SelectionChanged -= lvSlides_SelectionChanged;
            lvSlides.SelectionChanged += lvSlides_SelectionChanged;
        }

        private void Thumbnail_MouseEnter(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                // Senders that are not a Grid, or whose DataContext is not a thumbnail view model,
                // are ignored without error.
                if (sender is Grid thumbnail)
                {
                    if (thumbnail.DataContext is VMPresenterViewThumbnail vmThumbnail)
                    {
                        vmThumbnail.IsHovering = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged through the service-located log wrapper and not rethrown, so a
                // failing hover update does not escape the event handler.
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(e);
            }
        }

        private void Thumbnail_MouseLeave(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                if (sender is Grid thumbnail)
                {
                    if (thumbnail.DataContext is VMPresenterViewThumbnail vmThumbnail)
                    {
                        vmThumbnail.IsHovering = false;
                    }
                }
            }
            catch (Exception e)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(e);
            }
        }

        private void ListView_MouseEnter(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                // The scrollbar thumb widens while the pointer is over the list;
                // ListView_MouseLeave sets the collapsed width back.
                ViewModel.ScrollBarThumbWidth = ConstantsClm.SCROLLBAR_EXPANDED_WIDTH;
            }
            catch (Exception e)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(e);
            }
        }


        private void ListView_MouseLeave(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            try
            {
                ViewModel.ScrollBarThumbWidth = ConstantsClm.SCROLLBAR_COLLAPSED_WIDTH;
            }
            catch (Exception e)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(e);
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            try
            {
                // Only width changes matter, so a height-only resize does not recompute the
                // thumbnail width.
                if (sizeChangedEventArgs.NewSize.Width != sizeChangedEventArgs.PreviousSize.Width)
                {
                    // ViewModel is null after unload, and a resize arriving then is skipped.
                    if (ViewModel != null)
                    {
                        ViewModel.UpdateThumbWidth();
                    }
                }
            }
            catch (Exception e)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(e);
            }
        }

        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // A resized panel gets its height and alignment applied again.
            AdjustWrapPanel();
        }

        private void WrapPanel_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Throws if this handler is wired to anything other than a WrapPanel.
            if (sender is WrapPanel panel)
            {
                _WrapPanel = panel;
                AdjustAlignment();
            }
            else
            {
                throw new Exception("Expecting WrapPanel");
            }
        }

        private void AdjustWrapPanel()
        {
            if (_WrapPanel != null && ViewModel != null)
            {
                // When lvSlides is null the lifted comparison null > 0 is false, so nothing is
                // changed.
                if (lvSlides?.Items.Count > 0)
                {
                    _WrapPanel.HorizontalAlignment = HorizontalAlignment.Left;
                    // Items on the list and Thumbnails on the view model are counted separately,
                    // so index 0 is read only when Thumbnails is non-empty.
                    if (ViewModel.Thumbnails.Count > 0)
                    {
                        // The first thumbnail's WrapPanelHeight sets the height of the whole row.
                        _WrapPanel.Height = ViewModel.Thumbnails[0].WrapPanelHeight;
                    }
                    // NaN means automatic width in XAML layout, so the panel widens as thumbnails
                    // are added.
                    _WrapPanel.Width = double.NaN;
                }
            }
        }

        private void ThumbnailGrid_MouseDown(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            // Equality means Ctrl alone: Ctrl+Shift does not match. Marking the press handled
            // stops it from routing further up to the list.
            if (Keyboard.GetModifierKeys() == VirtualKeyModifiers.Control)
            {
                pointerRoutedEventArgs.Handled = true;
            }
        }

        private void lvSlides_ContextRequested(UIElement sender, ContextRequestedEventArgs args)
        {
            // Without the hide-slides feature the event is left unhandled and no menu appears.
            if (ViewModel == null || !ViewModel.IsHideSlidesEnabled)
            {
                return;
            }

            // find the thumbnail under the pointer
            VMPresenterViewThumbnail? thumb = null;
            DependencyObject? orig = args.OriginalSource as DependencyObject;
            if (orig != null)
            {
                // Walks up from the element that raised the request to the first ancestor whose
                // DataContext is a thumbnail view model.
                for (DependencyObject d = orig;
                     d != null;
                     d = VisualTreeHelper.GetParent(d))
                {
                    if (d is FrameworkElement fe && fe.DataContext is VMPresenterViewThumbnail t)
                    {
                        thumb = t;
                        break;
                    }
                }
            }

            // A request outside any thumbnail, or on a thumbnail without a Slide, shows no menu.
            if (thumb?.Slide == null)
            {
                return;
            }

            // The menu item passes no CommandParameter, so this property is the only link between
            // HideSlideCommand and the clicked thumbnail.
            ViewModel.ContextMenuTargetThumbnail = thumb;
            // When TryGetPosition returns false, as for a keyboard-invoked request, location stays
            // at the default (0,0) relative to sender.
            args.TryGetPosition(sender, out var location);

            var menu = new MenuFlyout();
            // When hiding is not available the item is still shown, but disabled.
            menu.Items.Add(new MenuFlyoutItem
            {
                Text = ViewModel.HideSlideLabel,
                Command = ViewModel.HideSlideCommand,
                IsEnabled = ViewModel.IsHideSlideAvailable
            });

            menu.ShowAt(sender as FrameworkElement, new FlyoutShowOptions { Position = location });
            // Marked handled so the request does not bubble on to other elements.
            args.Handled = true;
        }

        private void lvSlides_SelectionChanged(object sender,SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            // Scrolls to the view model's SelectedThumbnail rather than the list's own
            // SelectedItem.
            lvSlides.ScrollIntoView(ViewModel.SelectedThumbnail);

            //after scroll, make sure item is visible
            if (lvSlides.ItemContainerGenerator.ContainerFromItem(lvSlides.SelectedItem) is FrameworkElement
                containerThatIsSelected)
            {
                // ContainerFromItem returns null when no container exists for the item, and then
                // this step is skipped.
                containerThatIsSelected.StartBringIntoView();
            }
        }

        private void VPresenterViewThumbnailPane_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // detach loaded event (autogenerated)
            this.Loaded -= new Microsoft.UI.Xaml.RoutedEventHandler(this.UserControl_Loaded);

            // detach unloaded
            this.Unloaded -= new Microsoft.UI.Xaml.RoutedEventHandler(this.VPresenterViewThumbnailPane_OnUnloaded);

            // detach grid sizechange
            mainGrid.SizeChanged -= new Microsoft.UI.Xaml.SizeChangedEventHandler(this.Grid_SizeChanged);

            // detach wrap panel loaded
            if (this._WrapPanel != null)
            {
                // The panel handlers can only be detached if WrapPanel_Loaded captured the panel.
                this._WrapPanel.Loaded -= new Microsoft.UI.Xaml.RoutedEventHandler(this.WrapPanel_Loaded);

                // detach size changed event
                this._WrapPanel.SizeChanged -= new Microsoft.UI.Xaml.SizeChangedEventHandler(this.WrapPanel_SizeChanged);
            }

            // detach listview events
            lvSlides.PointerEntered -= this.ListView_MouseEnter;
            lvSlides.PointerExited -= this.ListView_MouseLeave;
            lvSlides.SelectionChanged -= this.lvSlides_SelectionChanged;
            lvSlides.PreviewKeyDown -= this.ListView_PreviewKeyDown;

            // With both fields null, AdjustAlignment and AdjustWrapPanel do nothing after unload.
            _WrapPanel = null;
            _scrollViewer = null;

            //remove reference to thumbnails
            foreach (var grid in _cleanupGrids)
            {
                // Each grid registered by ThumbnailGrid_OnLoaded loses its load and pointer
                // handlers.
                grid.Loaded -= new Microsoft.UI.Xaml.RoutedEventHandler(this.ThumbnailGrid_OnLoaded);
                grid.PointerEntered -= this.Thumbnail_MouseEnter;
                grid.PointerExited -= this.Thumbnail_MouseLeave;
                grid.PointerPressed -= this.ThumbnailGrid_MouseDown;
            }

            _cleanupGrids.Clear();

            // Handlers that check ViewModel for null return early from now on.
            ViewModel = null;
        }

        private void ThumbnailGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Grid grd)
            {
                // The Contains check stops a grid that loads more than once from being listed
                // twice.
                if (!_cleanupGrids.Contains(grd))
                {
                    _cleanupGrids.Add(grd);
                }
            }
        }

        private void ListView_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            switch (e.Key)
            {
                // Right and Left move between slides and are marked handled, so the list does not
                // act on them.
                case global::Windows.System.VirtualKey.Right:
                    ViewModel.GoNextSlide();
                    e.Handled = true;
                    break;
                case global::Windows.System.VirtualKey.Left:
                    ViewModel.GoPrevSlide();
                    e.Handled = true;
                    break;
                case global::Windows.System.VirtualKey.Up:
                // Up and Down are swallowed so the list's own arrow navigation cannot move the
                // selection; every other key passes through.
                case global::Windows.System.VirtualKey.Down:
                    // do nothing
                    e.Handled = true;
                    break;
            }
        }
    }
}
