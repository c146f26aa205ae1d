/*
 * Shows the inventory monitoring lines in a list built by the related-list helper, lets the user
 * drag that list between a narrow column and a wide span, and opens a slide-in data entry pane for
 * the chosen line. The VMInvMon is read from DataContext in UserControl_Loaded, so the handlers
 * and IMassDataEntry members that use _invMon rely on Loaded having run first. Selection runs
 * through the view model: setting RLSelectedLine raises PropertyChanged, which calls SelectItem,
 * and the popup's IsOpen is bound to RLSelectedLine, so clearing that property hides the pane.
 * Widths are recomputed in SizeChanged, LayoutUpdated and the manipulation handlers, keyed on
 * LinesCanvas's grid column, where column 2 means narrow and column 1 with span 2 means wide.
 * CleanUp detaches the handlers that were attached.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.ProductInformation;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.View.InventoryMonitor
{
    internal sealed partial class ViewInvMonLine : UserControl, IMassDataEntry
    {
        /// <summary>
        /// Related list that builds the ListView and exposes column widths, the edit page and the
        /// selection-holding View used for up/down moves.
        /// </summary>
        private InvMonLineRelatedList  _linesRelatedList;

        /// <summary>
        /// Entry content placed inside _edgeSlideInPanel; it is created together with that popup in
        /// SelectItem and resized in SizeChanged.
        /// </summary>
        private InvMonLineEntry _lineEntryPanel;

        /// <summary>
        /// Created once, on the first SelectItem, and reused for later selections; SizeChanged
        /// repositions it only when it exists.
        /// </summary>
        private TaskPanePopup _edgeSlideInPanel;

        /// <summary>
        /// Null until UserControl_Loaded runs, and InitCurrentView and OnVisibilityExChanged check
        /// for that.
        /// </summary>
        private VMInvMon _invMon;

        /// <summary>
        /// Horizontal offset applied to LinesCanvas while it is dragged; it is reset to 0 when the
        /// drag ends, so the canvas snaps back or jumps to its new column.
        /// </summary>
        private TranslateTransform _dragTranslation;

        /// <summary>
        /// ListView taken out of the StackPanel returned by the related list and hosted directly in
        /// LinesViewGrid.
        /// </summary>
        private ListView _linesListView;

        private readonly System.Collections.Generic.List<SeltaVo.ViewModel.InventoryMonitor.VMInvMonLine> _addedLines= new ();      

        private SeltaVo.Model.MAssortment _selectedAssortMent;
        internal ProductInformation.ProductInfoControl _prodInfoCtrl;
        /// <summary>
        /// The ListView's inner ScrollViewer, looked up again on each layout pass because
        /// RefreshRLView sets it back to null when the list is rebuilt.
        /// </summary>
        private ScrollViewer _mainScroll;
      
        /// <summary>
        /// Set when a manipulation starts near the scroll bars, so that the drag logic leaves the
        /// gesture alone until it completes.
        /// </summary>
        private bool _isScrolling;
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider=CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        /// <summary>
        /// Bound to this control's own Visibility in the constructor, so every visibility change
        /// reaches OnVisibilityExChanged.
        /// </summary>
        public object VisibiltyEx
        {
            get { return GetValue(VisibiltyExProperty); }
            set { SetValue(VisibiltyExProperty, value); }
        }

        public static readonly DependencyProperty VisibiltyExProperty =
            DependencyProperty.Register("VisibiltyEx", typeof(object), typeof(ViewInvMonLine), new PropertyMetadata(null, OnVisibiltyExChanged));


        private static void OnVisibiltyExChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ViewInvMonLine).OnVisibilityExChanged(e);
        }

        /// <summary>
        /// Visibility changes before Loaded are ignored because no view model is known yet.
        /// </summary>
        private void OnVisibilityExChanged(DependencyPropertyChangedEventArgs e)
        {

            if (_invMon != null)
            {
                //While we are on an existing form we don't care about changes to editor visibility.
                //Only when we are coming back from another assortment do we want to refresh the view.
                InitCurrentView();
            }
        }
        /// <summary>
        /// The passed list must be an InvMonLineRelatedList; RefreshRLView dereferences the cast
        /// result without a check.
        /// </summary>
        public ViewInvMonLine(TortenexRelatedListEdit relatedList)
        {
            this.InitializeComponent();

            _metadataProvider.GetFieldDefn("product__v", "product_identifier__v", true);
            _linesRelatedList = relatedList as InvMonLineRelatedList;
            // A self-relative binding to Visibility turns this control's own show and hide into
            // property change callbacks.
            var bind = new Binding() { Path = new PropertyPath("Visibility"), RelativeSource = new RelativeSource() { Mode = RelativeSourceMode.Self } };
            SetBinding(VisibiltyExProperty, bind);
            RefreshRLView();
            // The transform is set as the canvas's RenderTransform, so ManipulationDelta only has
            // to change its X value to slide the lines sideways.
            _dragTranslation = new TranslateTransform();
            LinesCanvas.RenderTransform = _dragTranslation;
        }

        /// <summary>
        /// Entry point from the RLSelectedLine change handler; null selections do nothing, so
        /// clearing the selection never reopens the pane.
        /// </summary>
        private void OpenLineDataEntry(VMInvMonLine vm)
        {
            if (vm == null) { return; }
            SelectItem(vm);
        }

        private static void OnProductViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ViewInvMonLine).InitCurrentView();
        }

        private static void OnReportViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ViewInvMonLine).InitCurrentView();
        }


        /// <summary>
        /// Resets the selection after a visibility or view change, so that no line stays
        /// highlighted from an earlier state.
        /// </summary>
        private void InitCurrentView()
        {
            if (_invMon == null) { return; }
            _invMon.SelectedLine = null;
        }

        /// <summary>
        /// Can be called again to rebuild the list; the old ListView is removed and its tap
        /// handlers are detached first, so rebuilding never doubles the handlers.
        /// </summary>
        public void RefreshRLView()
        {
            if (_linesListView != null && LinesViewGrid.Children.Contains(_linesListView)) 
            { 
                LinesViewGrid.Children.Remove(_linesListView);
                _linesListView.RightTapped -= _linesListView_RightTapped;
                _linesListView.Tapped -= _linesListView_Tapped;
            }

            // The builder is expected to return a StackPanel holding exactly one ListView; any
            // other shape leaves the current list untouched.
            StackPanel sp = _linesRelatedList.buildFullRelatedList(true) as StackPanel;
            if (sp != null && sp.Children.Count == 1)
            {
                _linesListView = sp.Children[0] as ListView;               
                _linesListView.RightTapped += _linesListView_RightTapped;
                _linesListView.Tapped += _linesListView_Tapped;
                // A XAML element can have only one parent, so the StackPanel is emptied before the
                // ListView goes into LinesViewGrid.
                sp.Children.Clear();
                LinesViewGrid.Children.Add(_linesListView);
                // The new ListView has its own ScrollViewer; clearing the cached one makes
                // LinesViewGrid_LayoutUpdated look it up again.
                _mainScroll = null;
            }
        }

        /// <summary>
        /// A plain tap on a line hides that line's delete button if it is showing; taps on elements
        /// bound to anything else are ignored.
        /// </summary>
        private void _linesListView_Tapped(object sender, TappedRoutedEventArgs e)
        {

            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe == null) { return; }
            if (fe.DataContext == null || !(fe.DataContext is VMInvMonLine) )
            {
                return; 
            }
            var itemClicked = (VMInvMonLine)fe.DataContext;
             
            if (itemClicked.ShowDelete)
            {
                itemClicked.ShowDelete = false;
            }
        }

        /// <summary>
        /// A right tap toggles the delete button on the tapped line and hides it on all the other
        /// lines in SafeInvMonLines, so only the tapped line can show one.
        /// </summary>
        private void _linesListView_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {

            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe == null) { return; }
            if (fe.DataContext == null || !(fe.DataContext is VMInvMonLine))
            {
                return;
            }
            VMInvMonLine itemClicked = (VMInvMonLine)fe.DataContext;
            itemClicked.ShowDelete = !itemClicked.ShowDelete;
            if (_invMon != null)
            {
                foreach (VMInvMonLine oli in _invMon.SafeInvMonLines)
                {
                    if (oli != itemClicked)
                        oli.ShowDelete = false;
                }
            }
        }

        /// <summary>
        /// Opens product details as a pane anchored to the right edge of the window, covering
        /// everything but the grid's first column.
        /// </summary>
        public void ShowProductInfo(Model.MProduct orderProd)
        {
            // Pane height is the grid height plus its top and bottom margins, e.g. 700 + 10 + 10 =
            // 720.
            double topmarg = myGrid.Margin.Top + myGrid.Margin.Bottom;
            double popuptopMargin = myGrid.ActualHeight + topmarg;

            double panelWidth = myGrid.ActualWidth - myGrid.ColumnDefinitions[0].ActualWidth;
            _prodInfoCtrl = new SeltaVo.View.ProductInformation.ProductInfoControl(orderProd, panelWidth);
            _prodInfoCtrl.Height = popuptopMargin;
            _prodInfoCtrl.Width = panelWidth;

            // The left offset puts the pane's right edge on the window edge: a window 1400 wide
            // with a 900 wide pane gives 500.
            double leftMargin = App.Window.Bounds.Width - panelWidth;
            double bottomMargin = App.Window.Bounds.Height - popuptopMargin;

            if (_prodInfoCtrl != null)
            {
                _prodInfoCtrl.OpenAsTaskPopup(leftMargin, bottomMargin);
            }
        }


        /// <summary>
        /// Skips the first selection (nothing removed) and reselecting the same group, then reloads
        /// the brands for the new group and syncs the Brand box index.
        /// </summary>
        private void Group_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 || e.AddedItems[0].Equals(e.RemovedItems[0]))
                return;

            SeltaVo.ViewModel.InventoryMonitor.InvMonProductSearch vm = (base.DataContext as VMInvMon).ProductSearch;            
            vm.UpdateBrands(true);
            Brand.SelectedIndex = vm.Brands.IndexOf(vm.SelectedBrand);
            _invMon.SelectedLine = null;
        }

        /// <summary>
        /// Mirror of Group_SelectionChanged: reloads the groups for the new brand, syncs the Group
        /// box, and clears the line selection, which closes the entry pane.
        /// </summary>
        private void Brand_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 || e.AddedItems[0].Equals(e.RemovedItems[0]))
                return;

            SeltaVo.ViewModel.InventoryMonitor.InvMonProductSearch vm = (base.DataContext as VMInvMon).ProductSearch;
            if(vm != null)
            {
                vm.UpdateGroups(true);
                Group.SelectedIndex = vm.Groups.IndexOf(vm.SelectedGroup);
            }
            _invMon.RLSelectedLine = null;
        }

        /// <summary>
        /// Runs whenever the brand dropdown closes, even when SelectionChanged returned early;
        /// choosing the all-products brand again therefore still reloads the groups.
        /// </summary>
        private void Brand_DropDownClosed(object sender, object e)
        {
            InvMonProductSearch vm = (base.DataContext as VMInvMon).ProductSearch;
            if (vm != null && vm.SelectedBrand == Model.MProduct.ProductAll)
            {
                vm.UpdateGroups(true);
                Group.SelectedIndex = vm.Groups.IndexOf(vm.SelectedGroup);
                _invMon.RLSelectedLine = null;
            }
        }

        /// <summary>
        /// Closes only the most recently opened product info pane, since _prodInfoCtrl holds the
        /// latest one.
        /// </summary>
        public void CloseProdInfoPopup()
        {
            if (_prodInfoCtrl != null)
            {
                _prodInfoCtrl.ClosePopup();
            }
        }

        /// <summary>
        /// Moves the highlight to vm, widens the lines canvas if it is narrow, and shows the entry
        /// pane for the line.
        /// </summary>
        public void SelectItem(SeltaVo.ViewModel.InventoryMonitor.VMInvMonLine vm)
        {
            if (vm == null) { return; }
            // Restores full opacity on the previously selected line; the newly selected line is
            // dimmed to 0 by the RLSelectedLine handler.
            if (_invMon.SelectedLine != null && vm != _invMon.SelectedLine)
            {
                _invMon.SelectedLine.BackGroundOpacity = 1;
            }


            // In the narrow state the canvas is moved to column 1 with span 2, so the list has the
            // width it needs alongside the entry pane.
            if (Grid.GetColumn(LinesCanvas) == 2)
            {
                Grid.SetColumn(LinesCanvas, 1);
                Grid.SetColumnSpan(LinesCanvas, 2);
                int minImageWidth = 24;
                // The canvas width is the grid width minus 30 plus the 24 px image allowance, e.g.
                // 1000 gives 994; the list is narrower by the drag bar width.
                double lineCanvasW = myGrid.ActualWidth - 30 + minImageWidth;
                LinesCanvas.Width = lineCanvasW;
                OrderLinesPanel.Width = lineCanvasW;
                _linesListView.Width = lineCanvasW - SeltaVo.View.Controls.DragBar.DRAG_BAR_WIDTH;  //moving canvas to 1st column fix flickering scroll bars

            }

            // SelectedLine is set before the pane is built or rendered, so the entry panel sees
            // the new line when Render runs.
            _invMon.SelectedLine = vm;

            // The popup and its entry panel are created only once; later selections reuse them and
            // only call Render.
            if (_edgeSlideInPanel == null)
            {
                double topmarg = myGrid.Margin.Top + myGrid.Margin.Bottom;
                double popuptopMargin = myGrid.ActualHeight + topmarg;

                // The listed field names are passed as a set to the data entry built on the edit
                // page.
                InvMonLineDataEntry _lineEntry = new InvMonLineDataEntry(_linesRelatedList.EditPage, new HashSet<string>() { "inventory_monitoring__v", "product__v", "product_identifier__v" });
                if (_lineEntryPanel != null)
                {
                    _lineEntryPanel.CleanUp();
                }
                _lineEntryPanel = new InvMonLineEntry(_lineEntry, this);

                _lineEntryPanel.Height = popuptopMargin;

                // The pane covers the grid minus its first and third columns, plus the part of the
                // drag bar that is not drawn.
                double panelWidth = myGrid.ActualWidth - myGrid.ColumnDefinitions[0].ActualWidth - myGrid.ColumnDefinitions[2].ActualWidth +
                   (SeltaVo.View.Controls.DragBar.DRAG_BAR_WIDTH - SeltaVo.View.Controls.DragBar.VISUAL_BAR_WIDTH);
                _lineEntryPanel.Width = panelWidth;

                double leftMargin = App.Window.Bounds.Width - panelWidth;
                double bottomMargin = App.Window.Bounds.Height - popuptopMargin;

                _edgeSlideInPanel = new TaskPanePopup(_lineEntryPanel, ClearSelectedLine, true);
                _edgeSlideInPanel.SetPosition(leftMargin, bottomMargin);
                                
                _edgeSlideInPanel.popUp.DataContext = _invMon;
                // IsOpen follows RLSelectedLine through the converter, so setting that property to
                // null closes the pane with no explicit call.
                _edgeSlideInPanel.popUp.SetBinding(Popup.IsOpenProperty, new Binding() { Path = new PropertyPath("RLSelectedLine"), Converter = new Converter.ObjectToBoolean() });

            }
           
            // Re-renders for every selection, including reselecting the same line.
            _lineEntryPanel.Render();
        }

        /// <summary>
        /// Passed to the popup as its callback; clearing RLSelectedLine also closes the popup
        /// through the IsOpen binding.
        /// </summary>
        private void ClearSelectedLine()
        {
            _invMon.RLSelectedLine = null;
        }

        /// <summary>
        /// Reports RLSelectedLine, not SelectedLine, as the selected item.
        /// </summary>
        public VMBase GetSelectedItem()
        {
            return _invMon.RLSelectedLine;
        }

        /// <summary>
        /// Runs on every layout pass, so it reapplies widths and scroll settings that the
        /// ListView's template may reset.
        /// </summary>
        private void LinesViewGrid_LayoutUpdated(object sender, object e)
        {
            if (_linesListView == null) { return; }


            // The ScrollViewer exists only after the ListView template is applied, so it is looked
            // up here rather than in RefreshRLView.
            _mainScroll = _linesListView.GetFirstDescendantOfType<ScrollViewer>();

            if (_mainScroll == null) { return; }
            // Setting the minimum width on the header grid and on the items presenter keeps the
            // columns from shrinking, so a horizontal scroll bar appears instead.
            if (_minColWidth != null && _mainScroll != null)
            {
                Grid internalGrid = _mainScroll.TopHeader as Grid;
                if (internalGrid != null)
                {
                    internalGrid.MinWidth = (double)_minColWidth;
                }


                // set control ItemsPresenter so horz scroll bars appear when content exceeds min width
                ItemsPresenter iPresenter = Utility.ViewUtils.FindChildControl<ItemsPresenter>(_linesListView, "ScrollViewerItemsPresenter");
                if (iPresenter != null)
                {
                    iPresenter.MinWidth = (double)_minColWidth;
                }
            }

            // A zero width means the grid has not been measured, and the width math below would
            // give a negative list width.
            if ((int)myGrid.ActualWidth == 0) { return; }

            int w = 0;

            // Narrow (column 2) uses the full grid width; wide uses the grid width minus 30 plus
            // 24, e.g. 1000 gives 994.
            if (Grid.GetColumn(LinesCanvas) == 2)
            {
                w = (int)myGrid.ActualWidth;
            }
            else
            {
                int minImageWidth = 24;
                w = (int)myGrid.ActualWidth - 30 + minImageWidth;
            }


            // Horizontal scrolling is shut off in the narrow state and allowed in the wide state,
            // where content may exceed the visible width.
            if (Grid.GetColumn(LinesCanvas) == 2)
            {
                if (_mainScroll != null)
                {
                    _mainScroll.HorizontalScrollMode = ScrollMode.Disabled;
                    _mainScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }

            }
            else
            {

                if (_mainScroll != null)
                {
                    _mainScroll.HorizontalScrollMode = ScrollMode.Auto;
                    _mainScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                }

            }

            // The list height is capped at the combined heights of the first two grid rows.
            double linesViewHeight = myGrid.RowDefinitions[1].ActualHeight + myGrid.RowDefinitions[0].ActualHeight;
            _linesListView.Width = w - SeltaVo.View.Controls.DragBar.DRAG_BAR_WIDTH;
            _linesListView.MaxHeight = linesViewHeight;
        }

        /// <summary>
        /// Ends a drag: a horizontal move of more than 100 px flips the canvas between narrow and
        /// wide, and shorter moves only snap back.
        /// </summary>
        private void OrderLinesPanel_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            if (!_isScrolling)
            {
                int colSpan = Grid.GetColumn(LinesCanvas);

                // Either direction counts, e.g. X = -120 or X = 120 flips the state, while X = 80
                // leaves the column as it was.
                if (Math.Abs(_dragTranslation.X) > 100)
                {
                    if (colSpan == 2)
                    {
                        Grid.SetColumn(LinesCanvas, 1);
                        Grid.SetColumnSpan(LinesCanvas, 2);
                        _mainScroll.HorizontalScrollMode = ScrollMode.Auto;
                        _mainScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }

                    else
                    {
                        Grid.SetColumn(LinesCanvas, 2);
                        Grid.SetColumnSpan(LinesCanvas, 1);
                        _invMon.RLSelectedLine = null;
                        _mainScroll.HorizontalScrollMode = ScrollMode.Disabled;
                        _mainScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

                    }
                }
                // Resetting the offset to 0 applies in both cases, so the canvas never stays
                // shifted after a drag.
                _dragTranslation.X = 0;
                ClearManipulationFlags();
            }
            else
            {
                // A scroll-bar gesture ends here; the flag is cleared so the next manipulation is
                // judged again.
                _isScrolling = false;
                return;
            }
            return;
        }

        /// <summary>
        /// Clears IsInManipulation on every line half a second after the drag ends, so the delay
        /// passes before the lines leave the manipulation state.
        /// </summary>
        private async Task ClearManipulationFlags()
        {
            await Task.Delay(500);
            foreach (var prod in _invMon.InvMonLines)
            {
                prod.IsInManipulation = false;
            }
        }

        /// <summary>
        /// Adds the horizontal delta to the canvas offset, so the canvas follows the finger;
        /// vertical motion is ignored.
        /// </summary>
        private void OrderLinesPanel_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
        {
            if (!_isScrolling)
            {
                _dragTranslation.X += e.Delta.Translation.X;
            }
            return;
        }

        /// <summary>
        /// Decides whether a gesture is a drag of the lines panel or use of a scroll bar, and
        /// prepares the lines for dragging.
        /// </summary>
        private void OrderLinesPanel_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
        {
            if (_mainScroll != null)
            {
                // A start within 25 px of the ScrollViewer's bottom or right edge is treated as
                // scroll bar use.
                if (e.Position.Y > _mainScroll.ActualHeight - 25 || e.Position.X > _mainScroll.ActualWidth - 25)
                {
                    _isScrolling = true;
                    return;
                }
            }

            // Marks each line as in manipulation and sets the wide widths at the start, e.g. a
            // 1000 wide grid gives a 994 wide canvas.
            int minImageWidth = 24;
            foreach (var prod in _invMon.InvMonLines)
            {
                prod.IsInManipulation = true;
            }
            double lineCanvasW = myGrid.ActualWidth - 30 + minImageWidth;
            LinesCanvas.Width = lineCanvasW;
            OrderLinesPanel.Width = lineCanvasW;
            _linesListView.Width = lineCanvasW - SeltaVo.View.Controls.DragBar.DRAG_BAR_WIDTH;  //moving canvas to 1st column fix flickering scroll bars
            return;
        }

        #region IMassDataEntry Members

        /// <summary>
        /// With an assortment chosen, the move is handed to the assortment view model; otherwise
        /// the ListView selection steps back by one.
        /// </summary>
        public bool MoveUp()
        {
            if (CanMoveUp())
            {
                if (_invMon.SelectedAssortment != null && _invMon.SelectedAssortment != IMAssortment.AssortmentNone)
                {
                    // reordering records of selected assortment within all InvMonLines for this collection widget
                    _invMon.VMAssortment.MoveUp();
                    // Keeps the moved line in view after the assortment view model reorders it.
                    _linesRelatedList.View.ScrollIntoView(_invMon.RLSelectedLine);
                }
                else
                {
                    // default reordering within the FetchRecordsForList data filtering order
                    _linesRelatedList.View.SelectedIndex--;
                    // Scrolls to and opens the newly selected item, so the entry pane follows the
                    // selection.
                    _linesRelatedList.View.ScrollIntoView(_linesRelatedList.View.SelectedItem);
                    this.SelectItem(_linesRelatedList.View.SelectedItem as SeltaVo.ViewModel.InventoryMonitor.VMInvMonLine);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same split as MoveUp, with extra vertical scrolling because ScrollIntoView alone may
        /// leave the line under the bottom edge.
        /// </summary>
        public bool MoveDown()
        {
            if (CanMoveDown())
            {
                if (_invMon.SelectedAssortment != null && _invMon.SelectedAssortment != IMAssortment.AssortmentNone)
                {
                    // reordering records of selected assortment within all InvMonLines for this collection widget
                    _invMon.VMAssortment.MoveDown();
                    _linesRelatedList.View.ScrollIntoView(_invMon.RLSelectedLine);
                    // _mainScroll stays null until a layout pass has found it, and then the extra
                    // scroll is skipped.
                    if(_mainScroll != null)
                    {
                        // need to scroll vertically if moved off-screen
                        FrameworkElement container = _linesListView.ContainerFromItem(_invMon.RLSelectedLine) as FrameworkElement;
                        if (container != null)
                        {
                            // Maps the line's top-left corner into the ScrollViewer's coordinates
                            // to find how far below the visible area it ends.
                            var location = container.TransformToVisual(_mainScroll).TransformPoint(new Windows.Foundation.Point(0, 0));

                            var containerBounds = new Windows.Foundation.Rect(
                                location,
                                new Windows.Foundation.Size(container.ActualWidth, container.ActualHeight));

                            // A line at Y 580 and 40 high ends at 620; in a viewport 600 high the
                            // view scrolls down by 20.
                            double scrollDelta = containerBounds.Bottom - _mainScroll.ActualHeight;

                            if (scrollDelta > 0)
                                _mainScroll.ChangeView(null, _mainScroll.VerticalOffset + scrollDelta, null);
                        }
                    }
                }
                else
                {
                    // default reordering beginning with the FetchRecordsForList data filtering order
                    _linesRelatedList.View.SelectedIndex++;
                    _linesRelatedList.View.ScrollIntoView(_linesRelatedList.View.SelectedItem);
                    this.SelectItem(_linesRelatedList.View.SelectedItem as SeltaVo.ViewModel.InventoryMonitor.VMInvMonLine);

                    if (_mainScroll != null)
                    {
                        FrameworkElement container = _linesListView.ContainerFromItem(_linesRelatedList.View.SelectedItem) as FrameworkElement;
                        if (container != null)
                        {
                            var location = container.TransformToVisual(_mainScroll).TransformPoint(new Windows.Foundation.Point(0, 0));

                            var containerBounds = new Windows.Foundation.Rect(
                                location,
                                new Windows.Foundation.Size(container.ActualWidth, container.ActualHeight));

                            double scrollDelta = containerBounds.Bottom - _mainScroll.ActualHeight;

                            if (scrollDelta > 0)
                                _mainScroll.ChangeView(null, _mainScroll.VerticalOffset + scrollDelta, null);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// With an assortment chosen the assortment view model decides; otherwise moving up needs a
        /// selected line that is not first in the list.
        /// </summary>
        public bool CanMoveUp()
        {
            if (_invMon.SelectedAssortment != null && _invMon.SelectedAssortment != IMAssortment.AssortmentNone)
            {
                if (_invMon.VMAssortment.CanMoveUp())
                    return true;
            }
            else
            {
                ItemCollection lines = _linesRelatedList.View.Items;
                VMInvMonLine vm = _invMon.SelectedLine;
                if (vm == null) return false;
                // IndexOf gives -1 for an item not in the list, which also returns false.
                return lines.IndexOf(vm) > 0;
            }
            return false;
        }

        /// <summary>
        /// Moving down needs a selected line whose index is below the last index, or the assortment
        /// view model's approval.
        /// </summary>
        public bool CanMoveDown()
        {
            if (_invMon.SelectedAssortment != null && _invMon.SelectedAssortment != IMAssortment.AssortmentNone)
            {
                if (_invMon.VMAssortment.CanMoveDown())
                    return true;
            }
            else
            {
                ItemCollection lines = _linesRelatedList.View.Items;
                VMInvMonLine vm = _invMon.SelectedLine;
                if (vm == null) return false;
                return lines.IndexOf(vm) < lines.Count - 1;
            }
            return false;
        }

        /// <summary>
        /// Accepts -1, which leaves the ListView with no selection, up to the last index; other
        /// values change nothing and return false.
        /// </summary>
        public bool SetSelectedIndex (int index)
        {
            if (_linesRelatedList.View != null)
            {
                if (index >= -1 && index < _linesRelatedList.View.Items.Count)
                {
                    _linesRelatedList.View.SelectedIndex = index;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the ListView's index directly, so -1 means nothing is selected.
        /// </summary>
        public int GetSelectedIndex()
        {
            return _linesRelatedList.View.SelectedIndex;
        }

        #endregion

        #region Event Handling
 
        /// <summary>
        /// Wires this control to its view model; the view model must already be the DataContext
        /// when the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _invMon = (base.DataContext as VMInvMon);

            _invMon.PropertyChanged += _invMon_PropertyChanged;

            // This view turns off the select-all, deselect and add-selected commands of the view
            // model.
            _invMon.ShowSelectAll = false;
            _invMon.ShowDeselect = false;
            _invMon.ShowAddSelected = false;

            InitCurrentView();

            // Changes to the line collection can rebind the list's source, see
            // InvMonLines_CollectionChanged.
            _invMon.InvMonLines.CollectionChanged += InvMonLines_CollectionChanged;
        }

        /// <summary>
        /// Detaches the handlers added in Loaded and RefreshRLView and closes any open popups;
        /// _invMon must be set, so Loaded must have run first.
        /// </summary>
        public void CleanUp()
        {
            _invMon.PropertyChanged -= _invMon_PropertyChanged;
            _invMon.InvMonLines.CollectionChanged -= InvMonLines_CollectionChanged;
            if (_edgeSlideInPanel != null) { _edgeSlideInPanel.Cleanup(); }
            if (_prodInfoCtrl != null) { _prodInfoCtrl.ClosePopup(); }
            if (_linesListView != null)
            {
                _linesListView.RightTapped -= _linesListView_RightTapped;
                _linesListView.Tapped -= _linesListView_Tapped;
            }
        }

        /// <summary>
        /// Rebinding is done only when no assortment is chosen; with an assortment the lines are
        /// ordered by the assortment view model.
        /// </summary>
        private void InvMonLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // selected assortment might have been modified, so be safe:
            if (_invMon.SelectedAssortment == null || _invMon.SelectedAssortment == IMAssortment.AssortmentNone)
            {
                // (some buggy condition after deleting MInvMonLine) ... now reinit the CollectionViewSource.Source binding ...
                _linesRelatedList.BindItemsSource();
            }
        }

        /// <summary>
        /// Reacts to two view model signals: a new RLSelectedLine opens the entry pane, and
        /// ReloadEntryButtons refreshes the pane's up and down buttons.
        /// </summary>
        void _invMon_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Only a non-null value opens the pane; a null value is handled by the popup's IsOpen
            // binding.
            if (e.PropertyName == "RLSelectedLine")
            {
                if (_invMon.RLSelectedLine != null)
                {
                    VMInvMonLine vm = _invMon.RLSelectedLine;
                    vm.BackGroundOpacity = 0;
                    //first close current edit of different record
                    if(vm != _invMon.SelectedLine && _lineEntryPanel != null)
                    {
                        // Runs before OpenLineDataEntry, because SelectItem replaces SelectedLine
                        // and the pending edit would then no longer be told apart.
                        _lineEntryPanel.TriggerLineChangeAccept();
                    }

                    OpenLineDataEntry(vm);
                }
            }

            if (e.PropertyName == "ReloadEntryButtons"  && _invMon.ReloadEntryButtons == true)
            {
                if(_lineEntryPanel != null)
                {
                    _lineEntryPanel.UpdateUpDownButtons();
                }
                // Resetting the flag to false marks the request as handled, so a later set to true
                // counts as a new change.
                _invMon.ReloadEntryButtons = false;
            }
        }

        /// <summary>
        /// Closes the entry pane when the control leaves the tree; handlers stay attached until
        /// CleanUp.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_edgeSlideInPanel != null)
            {
                _edgeSlideInPanel.popUp.IsOpen = false;
            }
        }      

        /// <summary>
        /// Minimum width for the list content, set in SizeChanged and applied in LayoutUpdated.
        /// </summary>
        private double? _minColWidth;

        /// <summary>
        /// Recomputes column widths, the pane's size and position, and the list's size whenever the
        /// control is resized.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // let user manually scroll horizontally when the content exceeeds the controls actual width and *do not*
            // adjust the width of the 2nd (i.e. variable-len) grid column when the user employs the scroll bar 
            _minColWidth = Math.Max(_linesRelatedList.RestColumnsWidth,
                                    ((int)myGrid.ActualWidth - 30 - _linesRelatedList.FirstColumnWidth));

            // The third column's width is the first list column's width plus the drag bar width
            // minus 26, e.g. 200 + DRAG_BAR_WIDTH - 26.
            myGrid.ColumnDefinitions[2].Width = new GridLength(_linesRelatedList.FirstColumnWidth + (DragBar.DRAG_BAR_WIDTH) - 24 - 2);

            // Resizing moves the open pane as well, using the same formulas as SelectItem but with
            // the newly set third column width.
            if (_edgeSlideInPanel != null)
            {
                double topmarg = myGrid.Margin.Top + myGrid.Margin.Bottom;
                double popuptopMargin = myGrid.ActualHeight + topmarg;

                _lineEntryPanel.Height = popuptopMargin;

                double panelWidth = myGrid.ActualWidth - myGrid.ColumnDefinitions[0].ActualWidth - myGrid.ColumnDefinitions[2].Width.Value +
                    (SeltaVo.View.Controls.DragBar.DRAG_BAR_WIDTH - SeltaVo.View.Controls.DragBar.VISUAL_BAR_WIDTH);
                _lineEntryPanel.Width = panelWidth;

                double leftMargin = App.Window.Bounds.Width - panelWidth;
                double bottomMargin = App.Window.Bounds.Height - popuptopMargin;

                _edgeSlideInPanel.SetPosition(leftMargin, bottomMargin);
            }


            // When GRID is 1st column - CANVAS width will equal GRID width, otherwise we have to account for the user's drag
            // as well as the phantom 24px of the must-have invisible Image control in the CANVAS

            int w = 0;

            // Narrow uses the full grid width; wide uses the grid width minus 6 (minus 30, plus
            // the 24 px image), e.g. 1000 gives 994.
            if (Grid.GetColumn(LinesCanvas) == 2)
            {
                w = (int)(myGrid.ActualWidth) ;
            }
            else
            {
                int minImageWidth = 24;
                w = (int)myGrid.ActualWidth - 30 + minImageWidth;
            }

            LinesCanvas.Width = w;
            OrderLinesPanel.Width = w;
            _linesListView.Width = w - SeltaVo.View.Controls.DragBar.DRAG_BAR_WIDTH;

            // Both the panel and the list take the combined height of the first two grid rows,
            // e.g. 60 + 540 = 600.
            double linesViewHeight = myGrid.RowDefinitions[1].ActualHeight + myGrid.RowDefinitions[0].ActualHeight ;
            OrderLinesPanel.Height = linesViewHeight;
            _linesListView.Height = linesViewHeight;
            _linesListView.MaxHeight = linesViewHeight;
        }

        /// <summary>
        /// Asks for confirmation with a catalog message, falling back to the given English text,
        /// and passes the view model's DeleteAllLines as the action of the dialog.
        /// </summary>
        private async void DeleteAllLinesBtn_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_IM_CONFIRM_DELETE_IM_LINES,
                MessageCatalogConstants.MSG_CAT_INVENTORY_MANAGEMENT,
                "Are you sure you want to delete all lines?"), _invMon.DeleteAllLines, null).Show();
        }

        #endregion




    }
}
