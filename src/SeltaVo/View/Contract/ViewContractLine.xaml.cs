/*
 * Shows a contract's lines in a list view taken from a related-list editor, and opens a slide-in
 * data entry popup for the line the user selects. The constructor builds the list view through
 * RefreshRLView. UserControl_Loaded takes the VMContract from DataContext and subscribes to its
 * PropertyChanged, so most other members need Loaded to have run first. When RLSelectedLine
 * becomes non-null, the handler calls OpenLineDataEntry, which reaches SelectItem; SelectItem
 * widens the lines canvas and builds the popup once, and the popup's IsOpen stays bound to
 * RLSelectedLine. Drag, size and layout handlers work out canvas and list widths from myGrid's
 * actual width, and CleanUp removes the handlers these steps attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.ProductInformation;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Contracts;

namespace SeltaVo.View.Contract
{
	// Interface for mass checkbox selection of View document; a contract line view is also a
	// mass data entry list for the data entry page (SeltaVo.View.IMassDataEntry).
	interface IMassDataEntry : View.IMassDataEntry
	{
		void ShowProductInfo(MProduct orderProd);
		VMBase GetSelectedItem();
		bool MoveUp();
		bool MoveDown();
		bool CanMoveUp();
		bool CanMoveDown();
		void CloseProdInfoPopup();
		/// <summary>
		/// In the implementation below, this returns false and leaves the selection alone when the
		/// index is outside -1 to item count minus one; -1 is accepted and clears the selection.
		/// </summary>
		bool SetSelectedIndex(int index);
		int GetSelectedIndex();
		void CleanUp();
        void RefreshRLView();
    }

	internal sealed partial class ViewContractLine : UserControl, IMassDataEntry
    {
        /// <summary>
        /// Set once in the constructor by an as-cast. It supplies the list view, the View used for
        /// index navigation, the column widths and the EditPage for data entry.
        /// </summary>
        private ContractLineRelatedListEdit _linesRelatedList;
        /// <summary>
        /// Content of the slide-in popup. It is replaced only when SelectItem builds a new popup,
        /// and the old panel is cleaned up first.
        /// </summary>
        private ContractLineEntry _lineEntryPanel;
        /// <summary>
        /// Created by the first SelectItem call and reused afterwards. Its IsOpen follows
        /// RLSelectedLine through a binding.
        /// </summary>
        private TaskPanePopup _edgeSlideInPanel;
        /// <summary>
        /// Null until UserControl_Loaded runs, so CleanUp, SelectItem and the move checks depend on
        /// Loaded having happened.
        /// </summary>
        private VMContract _contract;

        // for drag editing
        private TranslateTransform _dragTranslation;
        /// <summary>
        /// The list view lifted out of the StackPanel built by the related list. RefreshRLView
        /// swaps it for a new one.
        /// </summary>
        private ListView _linesListView;
        // product info for OrderProduct
        internal ProductInfoControl _prodInfoCtrl;

        // to allow touchpad click on Search and RL grid
        private bool _isScrolling;
        // main vertical scrollbar
        private ScrollViewer _mainScroll;
        /// <summary>
        /// Null until the first SizeChanged. LayoutUpdated then applies it as the minimum width of
        /// the header and item presenter.
        /// </summary>
        private double? _minColWidth;

        // keeps product lines added during search view.
        private List<VMContractLine> _addedLines = new List<VMContractLine>();

        /// <summary>
        /// The list view is built here, before Loaded, so only _linesRelatedList is needed at this
        /// point and not _contract.
        /// </summary>
        public ViewContractLine(TortenexRelatedListEdit relatedList)
		{
			InitializeComponent();

			_linesRelatedList = relatedList as ContractLineRelatedListEdit;
            RefreshRLView();
            // for drag editing
            _dragTranslation = new TranslateTransform();
			// The manipulation handlers change _dragTranslation.X, which slides LinesCanvas
			// sideways during a drag.
			LinesCanvas.RenderTransform = _dragTranslation;
		}

        /// <summary>
        /// Undoes the PropertyChanged subscription made in Loaded and the list handlers added in
        /// RefreshRLView. It dereferences _contract, so Loaded must have run first.
        /// </summary>
        public void CleanUp()
		{
			_contract.PropertyChanged -= _contract_PropertyChanged;

			if (_edgeSlideInPanel != null)
				_edgeSlideInPanel.Cleanup();

			if (_prodInfoCtrl != null)
				_prodInfoCtrl.ClosePopup();

			if (_linesListView != null)
			{
				_linesListView.RightTapped -= _linesListView_RightTapped;
                _linesListView.Tapped -= _linesListView_Tapped;
            }
		}

       
        public void RefreshRLView()
        {
            // remove list view & handler
            if (_linesListView != null && LinesViewGrid.Children.Contains(_linesListView))
            {
                // The old list view is taken out of the grid and unhooked, so the grid never holds
                // two lists and the old list's taps no longer toggle delete mode.
                LinesViewGrid.Children.Remove(_linesListView);
                _linesListView.RightTapped -= _linesListView_RightTapped;
                _linesListView.Tapped -= _linesListView_Tapped;
            }
            // create list view
            var sv = _linesRelatedList.buildFullRelatedList(true) as StackPanel;
            // A new list is added only when the build gives back a StackPanel with exactly one
            // child.
            if (sv != null && sv.Children.Count == 1)
            {
                _linesListView = sv.Children[0] as ListView;
                _linesListView.RightTapped += _linesListView_RightTapped;
                _linesListView.Tapped += _linesListView_Tapped;
                // A XAML element can have only one parent, so the list view is detached from the
                // StackPanel before it is added to LinesViewGrid.
                sv.Children.Clear();
                LinesViewGrid.Children.Add(_linesListView);
                // The cached scroll viewer belonged to the old list view. LayoutUpdated looks up
                // the new one on the next layout pass.
                _mainScroll = null;
            }
        }

        /// <summary>
        /// A left tap on a line hides that line's delete control. Taps on elements whose
        /// DataContext is not a VMContractLine are ignored.
        /// </summary>
        private void _linesListView_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (!(e.OriginalSource is FrameworkElement fe))
                return;
            if (fe.DataContext == null || !(fe.DataContext is VMContractLine vm))
                return;

            if (vm.ShowDelete)
                vm.ShowDelete = false;

        }

        /// <summary>
        /// A right tap toggles delete mode on the tapped line and turns it off on every other line
        /// in SafeContractLines, so at most one of those lines shows delete at a time.
        /// </summary>
        private void _linesListView_RightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
        {
            if (!(e.OriginalSource is FrameworkElement fe))
                return;
            if (fe.DataContext == null || !(fe.DataContext is VMContractLine vm))
                return;

            vm.ShowDelete = !vm.ShowDelete;

            if (_contract != null)
            {
                foreach (var l in _contract.SafeContractLines)
                    if (l != vm)
						l.ShowDelete = false;
            }
        }

        private void OpenLineDataEntry(VMContractLine vm)
        {
            if (vm == null)
                return;

			SelectItem(vm);
        }

		/// <summary>
		/// Dependency-property change callback. It casts d without a check and re-runs
		/// InitCurrentView.
		/// </summary>
		private static void OnProductViewChanged(DependencyObject d, 
			DependencyPropertyChangedEventArgs e)
		{
			var me = d as ViewContractLine;
			me.InitCurrentView();
		}

		private void InitCurrentView()
		{
			var vm = _contract;
		}
			
		/// <summary>
		/// The handler returns early when nothing was removed, as when the box is first filled, or
		/// when the same item is picked again. Only a real change refreshes brands and clears both
		/// selected lines.
		/// </summary>
		private void Group_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 || 
				e.AddedItems[0].Equals(e.RemovedItems[0]))
				return;

			var productSearch = (DataContext as VMContract).ProductSearch;

            // force update of brands
            productSearch.UpdateBrands();
            // IndexOf gives -1 when SelectedBrand is not in Brands, and that clears the Brand
            // box's selection.
            Brand.SelectedIndex = productSearch.Brands.IndexOf(productSearch.SelectedBrand);

			// remove the current selection from the Products ListView and details view
			(DataContext as VMContract).SelectedLine = null;
			(DataContext as VMContract).RLSelectedLine = null;
		}

        /// <summary>
        /// Mirror of Group_SelectionChanged: a real brand change rebuilds the groups, syncs the
        /// Group box and clears RLSelectedLine.
        /// </summary>
        private void Brand_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 ||
                e.AddedItems[0].Equals(e.RemovedItems[0]))
                return;

            var productSearch = (DataContext as VMContract).ProductSearch;
            productSearch.UpdateGroups();
            Group.SelectedIndex = productSearch.Groups.IndexOf(productSearch.SelectedGroup);
            (DataContext as VMContract).RLSelectedLine = null;
        }

        /// <summary>
        /// Runs whenever the dropdown closes with ProductAll selected, whether or not the selection
        /// changed, so picking "all" again still rebuilds the groups.
        /// </summary>
        private void Brand_DropDownClosed(object sender, object e)
        {
			// if all brands selected, add all product groups
            var productSearch = (DataContext as VMContract).ProductSearch;
            if (productSearch != null && productSearch.SelectedBrand == MProduct.ProductAll)
            {
                productSearch.UpdateGroups();
                Group.SelectedIndex = productSearch.Groups.IndexOf(productSearch.SelectedGroup);
                (DataContext as VMContract).RLSelectedLine = null;
            }
        }

        /// <summary>
        /// If the canvas sits in the collapsed column 2, it is moved to span columns 1–2 and
        /// widened to grid width − 30 + 24. For example, a grid 1000 wide gives 994, and the list
        /// gets 994 − DRAG_BAR_WIDTH. The method then records the line and opens the popup.
        /// </summary>
        public void SelectItem(VMContractLine vm)
		{
            if (vm == null)
                return;

			int column = Grid.GetColumn(LinesCanvas);
            if (column == 2) // expand canvas
			{
				Grid.SetColumn(LinesCanvas, 1);
				Grid.SetColumnSpan(LinesCanvas, 2);
				var sideMargin = 24;
				var canvasWidth = myGrid.ActualWidth - 30 + sideMargin; // right margin
				// A width below the drag bar's means the grid is not laid out yet, so 80% of the
				// window width is used instead.
				if (canvasWidth < DragBar.DRAG_BAR_WIDTH)
					canvasWidth = (int)(App.Window.Bounds.Width * 0.8);
				LinesCanvas.Width = canvasWidth;
				OrderLinesPanel.Width = canvasWidth;
                _linesListView.Width = canvasWidth - DragBar.DRAG_BAR_WIDTH;
            }

			// CanMoveUp and CanMoveDown read SelectedLine, so it has to be updated before any
			// navigation.
			_contract.SelectedLine = vm;
			if (_edgeSlideInPanel == null)
			{
                // this controls the height of the popup. Subtract to prevent controls in 
                // data entry panel from sliding off the bottom of the screen.
                var marginHeight = myGrid.Margin.Top + myGrid.Margin.Bottom;
                var panelHeight = myGrid.ActualHeight + marginHeight;

                // These reference fields are passed to ContractLineDataEntry as the excluded set.
                HashSet<string> excludedReferenceFields =
                    new HashSet<string>(
                        new[] { "product__v", "product_identifier__v", "contract__v" });
                var dataEntry = new ContractLineDataEntry(_linesRelatedList.EditPage, excludedReferenceFields);
				// only one Order Line Entry with TortenexTextBox controls.
				if (_lineEntryPanel != null)
					_lineEntryPanel.CleanUp();
               
                _lineEntryPanel = new ContractLineEntry(dataEntry, this);
				_lineEntryPanel.Height = panelHeight;

                // The panel covers the grid minus columns 0 and 2, plus the part of the drag bar
                // that is not drawn. For example, a grid of 1200 with columns of 200 and 300 gives
                // 700 plus that gap.
                var panelWidth = myGrid.ActualWidth - myGrid.ColumnDefinitions[0].ActualWidth - 
					myGrid.ColumnDefinitions[2].ActualWidth + (DragBar.DRAG_BAR_WIDTH - DragBar.VISUAL_BAR_WIDTH);
				if (panelWidth < 0)
					panelWidth = (int)(App.Window.Bounds.Width * 0.4);
				_lineEntryPanel.Width = panelWidth;

                // Define where the top left corner of the popup should start.
                var panelHorizontalOffset = App.Window.Bounds.Width - panelWidth;
                var panelVerticalOffset = App.Window.Bounds.Height - panelHeight;

                // The pane gets ClearSelectedLine as its callback. Setting RLSelectedLine to null
                // turns IsOpen false through the binding below.
                _edgeSlideInPanel = new TaskPanePopup(_lineEntryPanel, ClearSelectedLine, true);
                _edgeSlideInPanel.SetPosition(panelHorizontalOffset, panelVerticalOffset);
                _edgeSlideInPanel.popUp.DataContext = _contract;
				_edgeSlideInPanel.popUp.SetBinding(Popup.IsOpenProperty, new Binding
				{
					Path = new PropertyPath("RLSelectedLine"),
					Converter = new ObjectToBoolean()
				});
			}

			// Runs on every selection, including when an existing popup is reused, so the panel
			// shows the newly selected line.
			_lineEntryPanel.Render();
		}

        private void ClearSelectedLine()
        {
            _contract.RLSelectedLine = null;
        }

        /// <summary>
        /// Each call creates a new ProductInfoControl and replaces the field, and
        /// CloseProdInfoPopup and CleanUp close that control. The width excludes only column 0, so
        /// the panel can cover the lines column.
        /// </summary>
        public void ShowProductInfo(MProduct orderProd)
        {
            // this controls the height of the popup
			// subtract to prevent controls in data entry panel from sliding off the bottom of the screen
            var marginHeight = myGrid.Margin.Top + myGrid.Margin.Bottom;
            var panelHeight = myGrid.ActualHeight + marginHeight;

            var panelWidth = myGrid.ActualWidth - myGrid.ColumnDefinitions[0].ActualWidth;

            _prodInfoCtrl = new ProductInfoControl(orderProd, panelWidth);
            _prodInfoCtrl.Height = panelHeight;
            _prodInfoCtrl.Width = panelWidth;

            // Define where the top left corner of the popup should start.
            var panelHorizontalOffset = App.Window.Bounds.Width - panelWidth;
            var panelVerticalOffset = App.Window.Bounds.Height - panelHeight;
            _prodInfoCtrl?.OpenAsTaskPopup(panelHorizontalOffset, panelVerticalOffset);
        }

		// for IMassDataEntry interface
		public void CloseProdInfoPopup()
		{
			_prodInfoCtrl?.ClosePopup();
		}

		/// <summary>
		/// Returns RLSelectedLine, which drives the popup, not SelectedLine, which drives
		/// navigation.
		/// </summary>
		public VMBase GetSelectedItem()
		{
			return _contract.RLSelectedLine;
		}

        /// <summary>
        /// A gesture that began on the scrollbar strip only resets the flag. Otherwise a horizontal
        /// drag of more than 100 px in either direction toggles the canvas: for example, −150 in
        /// column 2 expands it, and the same drag in columns 1–2 collapses it.
        /// </summary>
        private void OrderLinesPanel_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            // reset after scrolling
            if (_isScrolling)
            {
                _isScrolling = false;
                return;
            }

            int column = Grid.GetColumn(LinesCanvas);

            // check drag 
            if (Math.Abs(_dragTranslation.X) > 100.0)
            {
                if (column == 2) // expand canvas
                {
                    Grid.SetColumn(LinesCanvas, 1);
                    Grid.SetColumnSpan(LinesCanvas, 2);

                    _mainScroll.HorizontalScrollMode = ScrollMode.Auto;
                    _mainScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
                else // collapse canvas
                {
                    Grid.SetColumn(LinesCanvas, 2);
                    Grid.SetColumnSpan(LinesCanvas, 1);

                    // Collapsing clears RLSelectedLine, which closes the data entry popup through
                    // its binding.
                    _contract.RLSelectedLine = null;
                    _mainScroll.HorizontalScrollMode = ScrollMode.Disabled;
                    _mainScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }
            }

            // The transform is reset so the canvas snaps back into its grid cell after the column
            // change.
            _dragTranslation.X = 0.0;

            // The call is not awaited, so the handler returns at once and the lines'
            // IsInManipulation flags clear about 500 ms later.
            ClearManipulationFlags();
        }

        private async Task ClearManipulationFlags()
        {
            // Flags don't clear immediately under the hood
            await Task.Delay(500);

            foreach (var line in _contract.ContractLines)
                line.IsInManipulation = false;
        }

        /// <summary>
        /// Only horizontal movement is added up; vertical deltas are ignored. Nothing accumulates
        /// while a scrollbar drag is in progress.
        /// </summary>
        private void OrderLinesPanel_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
        {
            if (_isScrolling)
                return;

            _dragTranslation.X += e.Delta.Translation.X;
        }

        /// <summary>
        /// A touch within 25 px of the scroll viewer's bottom or right edge counts as scrollbar
        /// use. For example, with ActualHeight 600, Y = 590 is past 575, so the drag is skipped.
        /// </summary>
        private void OrderLinesPanel_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
        {
            if (_mainScroll != null)
            {
                // Scrolling mainscroll controls
                if (e.Position.Y > (_mainScroll.ActualHeight - 25) || e.Position.X > (_mainScroll.ActualWidth - 25))
                {
                    _isScrolling = true;
                    return;
                }
            }

            // Before a drag, every line is flagged as in manipulation and the canvas gets the full
            // expanded width so it can slide across.
            var sideMargin = 24;
            foreach (var line in _contract.ContractLines)
                line.IsInManipulation = true;

            var canvasWidth = myGrid.ActualWidth - 30 + sideMargin;
            LinesCanvas.Width = canvasWidth;
            OrderLinesPanel.Width = canvasWidth;
            _linesListView.Width = canvasWidth - DragBar.DRAG_BAR_WIDTH;
		}

        // wait till ScrollViewer is defined in the display area
        private void LinesViewGrid_LayoutUpdated(object sender, object e)
        {
            // Runs on every layout pass and looks up the list's ScrollViewer again each time,
            // because it only exists once the template has been applied.
            if (_linesListView == null)
                return;

            _mainScroll = _linesListView.GetFirstDescendantOfType<ScrollViewer>();
            if (_mainScroll == null)
                return;

            // Set Min Width once
            if (_minColWidth != null && _mainScroll != null)
            {
                // Header Grid
                var headerGrid = _mainScroll.TopHeader as Grid;
                if (headerGrid != null)
                    headerGrid.MinWidth = _minColWidth.Value;
                var itemPresenter = ViewUtils.FindChildControl<ItemsPresenter>(_linesListView, "ScrollViewerItemsPresenter");
                if (itemPresenter != null)
                    itemPresenter.MinWidth = _minColWidth.Value;
            }

            // wait until data is initialized
            if ((int)myGrid.ActualWidth == 0)
                return;

            var sideMargin = 24;
            int columnMargin = 0;
            int column = Grid.GetColumn(LinesCanvas);
            // The margin is always sideMargin, whatever column the canvas is in.
            columnMargin = sideMargin;

            var canvasWidth = (int)myGrid.ActualWidth - 30 + columnMargin;

            // show/hide the scrollbar on Canvas 
            if (column == 2)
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
            // The list may grow to the combined height of rows 0 and 1.
            var canvasHeight = myGrid.RowDefinitions[1].ActualHeight + myGrid.RowDefinitions[0].ActualHeight;
            
            _linesListView.Width = canvasWidth - DragBar.DRAG_BAR_WIDTH;
            _linesListView.MaxHeight = canvasHeight;

        }

        /// <summary>
        /// Moves the View's selection up by one, scrolls it into view and opens data entry for it.
        /// CanMoveUp decides from SelectedLine's position, not from SelectedIndex.
        /// </summary>
        public bool MoveUp()
        {
            if (CanMoveUp())
            {
                _linesRelatedList.View.SelectedIndex--;
				_linesRelatedList.View.ScrollIntoView(_linesRelatedList.View.SelectedItem);
                SelectItem(_linesRelatedList.View.SelectedItem as VMContractLine);
                return true;
            }
            return false;
        }

        public bool MoveDown()
        {
            if (CanMoveDown())
            {
                // Same as MoveUp in the other direction. The scroll adjustment below is needed
                // because ScrollIntoView can leave the item's bottom clipped.
                _linesRelatedList.View.SelectedIndex++;
                _linesRelatedList.View.ScrollIntoView(_linesRelatedList.View.SelectedItem);
                SelectItem(_linesRelatedList.View.SelectedItem as VMContractLine);

                // Adjust vertical scroll.
                if (_mainScroll != null)
                {
                    if (_linesListView.ContainerFromItem(_linesRelatedList.View.SelectedItem) is FrameworkElement it)
                    {
                        // Finds the item's top-left corner relative to the scroll viewer. If its
                        // bottom is below the viewport, the view scrolls by the overflow: a bottom
                        // at 640 in a 600-high viewer scrolls down by 40.
                        var origin = it.TransformToVisual(_mainScroll).TransformPoint(new Windows.Foundation.Point());
                        var itemBounds = new Windows.Foundation.Rect(origin, new Windows.Foundation.Size(it.ActualWidth, it.ActualHeight));
                        var itemBottomOffsetY = itemBounds.Bottom - _mainScroll.ActualHeight;
                        if (itemBottomOffsetY > 0)
                        {
                            _mainScroll.ChangeView(null, _mainScroll.VerticalOffset + itemBottomOffsetY, null);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// IndexOf gives -1 for a line not in the items, so in that case this returns false, as it
        /// does for index 0.
        /// </summary>
        public bool CanMoveUp()
        {
            ItemCollection items = _linesRelatedList.View.Items;
            VMContractLine item = _contract.SelectedLine;
            
            if (item == null)
                return false;

            return items.IndexOf(item) > 0;
        }

        /// <summary>
        /// True when SelectedLine's index is less than the last index, Count − 1.
        /// </summary>
        public bool CanMoveDown()
        {
            ItemCollection items = _linesRelatedList.View.Items;
            VMContractLine item = _contract.SelectedLine;
            
            if (item == null)
                return false;

            return items.IndexOf(item) < (items.Count - 1);
        }

        public bool SetSelectedIndex(int index)
        {
            // The View must exist and the index must lie between -1 and Count − 1.
            if ( _linesRelatedList.View != null && index >= -1 && index < _linesRelatedList.View.Items.Count )
            {
                _linesRelatedList.View.SelectedIndex = index;
                return true;
            }
            return false;
        }

        public int GetSelectedIndex()
        {
            return _linesRelatedList.View.SelectedIndex;
        }

		/// <summary>
		/// DataContext is read only here, so a DataContext set after loading is not picked up into
		/// _contract.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
			_contract = DataContext as VMContract;
            _contract.PropertyChanged += _contract_PropertyChanged;
			InitCurrentView();
        }

		private void _contract_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			//show the EM control whenever we switch to contract line edit.
			if (e.PropertyName == "RLSelectedLine" && _contract.RLSelectedLine != null)
			{
				var selectedLine = _contract.RLSelectedLine;
				// When the line changes, the entry panel accepts its pending edits now, because
				// saving again in the line-changed path would save twice.
				if (selectedLine != _contract.SelectedLine)
				{
					//calling save twice causes problem (EMP override) so we capture in-progress data now rather than in LineChanged event.
					if (_lineEntryPanel != null)
						_lineEntryPanel.TriggerLineChangeAccept();
				}

				OpenLineDataEntry(selectedLine);
			}
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Closes the slide-in popup directly when the control leaves the tree.
			if (_edgeSlideInPanel != null)
				_edgeSlideInPanel.popUp.IsOpen = false;
		}

        // Main Container Height and Width
		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
            // The minimum column width is the larger of the related list's rest-column width and
            // the space left after the first column. For example, a grid of 1000 with
            // FirstColumnWidth 250 and RestColumnsWidth 600 gives max(600, 720) = 720.
            _minColWidth = Math.Max(_linesRelatedList.RestColumnsWidth, (int)myGrid.ActualWidth - 30 - _linesRelatedList.FirstColumnWidth);

			var sideMargin = 24;
			// Column 2 holds the collapsed canvas. Its width is the first column plus the drag
			// bar, minus 26.
			myGrid.ColumnDefinitions[2].Width = new GridLength(_linesRelatedList.FirstColumnWidth + DragBar.DRAG_BAR_WIDTH - sideMargin - 2);

			// An open popup is resized and repositioned. Its width uses column 2's newly set
			// Width.Value, because ActualWidth is not updated until the next layout.
			if (_edgeSlideInPanel != null)
			{				
				// this controls the height of the popup.
				// subtract to prevent controls in data entry panel from sliding off the bottom of the screen
				var marginHeight = myGrid.Margin.Top + myGrid.Margin.Bottom;
				var panelHeight = myGrid.ActualHeight + marginHeight;
				_lineEntryPanel.Height = panelHeight;

				// panel width doesn't account for right gap bar
                var panelWidth = myGrid.ActualWidth - myGrid.ColumnDefinitions[0].ActualWidth 
					- myGrid.ColumnDefinitions[2].Width.Value + (DragBar.DRAG_BAR_WIDTH - DragBar.VISUAL_BAR_WIDTH);
                _lineEntryPanel.Width = panelWidth;

                // Define where the top left corner of the popup should start.
                var panelHorizontalOffset = App.Window.Bounds.Width - panelWidth;
                var panelVerticalOffset = App.Window.Bounds.Height - panelHeight;
                _edgeSlideInPanel.SetPosition(panelHorizontalOffset, panelVerticalOffset);
			}

            int width = 0;
            int column = Grid.GetColumn(LinesCanvas);

            var columnMargin = sideMargin;

            // The canvas width uses the same formula as SelectItem, grid − 30 + 24, whatever
            // column the canvas is in.
            width = (int)this.myGrid.ActualWidth - 30 + columnMargin;

            LinesCanvas.Width = width;
            OrderLinesPanel.Width = width;
            _linesListView.Width = (double)width - DragBar.DRAG_BAR_WIDTH;

            var height = myGrid.RowDefinitions[1].ActualHeight + myGrid.RowDefinitions[0].ActualHeight;

            OrderLinesPanel.Height = height;
            _linesListView.Height = height;
            _linesListView.MaxHeight = height;
        }
      
        /// <summary>
        /// Runs the search's add command for the selected products and then rebuilds the list view,
        /// so the added lines show up.
        /// </summary>
        private void AddSelectedBtn_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
                return;
            var searchVal = btn.DataContext as ContractProductSearch;
            if (searchVal == null)
                return;

            searchVal.AddSelectedCommand.Execute(null);
            RefreshRLView();
        }
    }
}
