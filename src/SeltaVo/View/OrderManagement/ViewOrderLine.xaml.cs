/*
 * Shows an order's lines in a list view taken from a related-list builder, lets the user open a
 * slide-in entry panel for one order line or one product line, and provides IMassDataEntry up/down
 * navigation between entries. The constructor pulls the ListView out of the related list, and
 * UserControl_Loaded then captures the VMOrder from DataContext, subscribes to its property and
 * collection changes, and builds the totals strip. A line or product selection flows through
 * DisplayEntryPanel or DisplayProductEntryPanel into the open methods, which create each entry
 * panel and popup on first use. Each popup's IsOpen is bound to RLSelectedLine or
 * SelectedProductLine, so clearing those properties closes it. Size and layout handlers keep the
 * list and panels sized to the grid, and CleanUp and root_Unloaded detach what Loaded and the
 * constructor attached.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using static SeltaVo.Utils.AppMessage;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.ProductInformation;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using ListView = Microsoft.UI.Xaml.Controls.ListView;
using Microsoft.UI.Xaml.Markup;

namespace SeltaVo.View.OrderManagement
{
    internal sealed partial class ViewOrderLine : UserControl, IMassDataEntry
    {
        /// <summary>
        /// Bound in the constructor to this control's own Visibility, so its change callback runs
        /// each time Visibility changes. The stored value itself is not read anywhere in this
        /// class; it serves only as that trigger.
        /// </summary>
        public static readonly DependencyProperty VisibiltyExProperty = DependencyProperty.Register(nameof(VisibiltyEx),
            typeof(object), typeof(ViewOrderLine),
            new PropertyMetadata(null, OnVisibiltyExChanged));

        public object VisibiltyEx
        {
            get => GetValue(VisibiltyExProperty);
            set => SetValue(VisibiltyExProperty, value);
        }

        /// <summary>
        /// Null until UserControl_Loaded or UserControl_SizeChanged takes the order from
        /// DataContext.
        /// </summary>
        public VMOrder VMOrder => _order;

        /// <summary>
        /// Resolved once per instance through the service locator. AddRunElements uses it to look
        /// up the label and name of each order total field.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider =
            ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// The related-list editor given to the constructor. RefreshRLView takes its built
        /// ListView, its EditPage seeds both entry panels, and the size and delivery-date handlers
        /// cast it to OrderLineRelatedList.
        /// </summary>
        private TortenexRelatedListEdit _orderLineRL;
        /// <summary>
        /// Entry panel for order lines, created on first use in OpenOrderLineDataEntry and reused
        /// after that. Its close callback is ClearSelectedLine.
        /// </summary>
        private OrderLineEntry _orderLineEntryPanel;
        /// <summary>
        /// Entry panel for product lines, created on first use in OpenOrderLineProductDataEntry.
        /// Its close callback is ClearSelectedProductLine.
        /// </summary>
        private OrderLineEntry _productOrderLineEntryPanel;
        /// <summary>
        /// Popup that hosts _orderLineEntryPanel. Its IsOpen follows the order's RLSelectedLine
        /// through an ObjectToBoolean binding.
        /// </summary>
        private TaskPanePopup _edgeSlideInPanel;
        /// <summary>
        /// Popup that hosts _productOrderLineEntryPanel. Its IsOpen follows the order's
        /// SelectedProductLine.
        /// </summary>
        private TaskPanePopup _productEdgeSlideInPanel;

        /// <summary>
        /// AddRunElements loads this XAML template with XamlReader after swapping {0} by plain
        /// string replacement. string.Format is not used because the markup's own binding braces
        /// would break it. This run draws a field label and a colon in the secondary text color.
        /// </summary>
        private static string RUN1 =
            "<Run xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
            "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" " +
            "Text=\"{0}: \" " +
            "Foreground=\"{ThemeResource TextFillColorSecondaryBrush}\"/>";

        /// <summary>
        /// Binds to the order's value through ValueToViewConverter, with the field name placed
        /// after "order__v." as the converter parameter.
        /// </summary>
        private static string RUN2 =
            "<Run xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
            "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" " +
            "Text=\"{Binding Order, Converter={StaticResource ValueToViewConverter}, ConverterParameter=order__v.{0}}\" " +
            "Foreground=\"{ThemeResource TextFillColorPrimaryBrush }\"/>";

        /// <summary>
        /// A run of blank text that AddRunElements puts between two consecutive fields.
        /// </summary>
        private static string RUN3 =
            "<Run xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
            "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" " +
            "Text=\"         \" " +
            "Foreground=\"{ThemeResource TextFillColorSecondaryBrush}\" />";

        /// <summary>
        /// The dependency property system requires a static callback, so this one forwards to the
        /// instance method.
        /// </summary>
        private static void OnVisibiltyExChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ViewOrderLine).OnVisibilityExChanged(e);
        }

        private void OnVisibilityExChanged(DependencyPropertyChangedEventArgs e)
        {
            // && binds tighter than ||, so a null order alone enters the block. Otherwise the
            // block runs only when RelatedObjToDisplay differs from the fixed marker value and
            // from the last value stored in _currentRL. The same value therefore never resets the
            // selection twice in a row.
            if (_order == null || (!(_order.RelatedObjToDisplay == "JimmyCrackCornAndIDon'tCare")) &&
                (string.IsNullOrEmpty(_currentRL) || _currentRL != _order.RelatedObjToDisplay))
            {
                // The related list may not have a view yet. In that case no reset is done, but
                // _currentRL is still updated.
                if (_orderLineRL.View != null)
                {
                    InitCurrentView();
                }

                if (_order != null)
                {
                    // Records the value just handled so that the next visibility change with the
                    // same related object does nothing.
                    _currentRL = _order.RelatedObjToDisplay;
                }
            }
        }

        private static void OnReportViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ViewOrderLine).InitCurrentView();
        }

        /// <summary>
        /// The only reset this view needs is clearing SelectedLine. With no order there is nothing
        /// to clear.
        /// </summary>
        private void InitCurrentView()
        {
            if (_order == null)
            {
                return;
            }

            _order.SelectedLine = null;
        }

        /// <summary>
        /// Starts empty, so the first non-marker RelatedObjToDisplay always counts as new.
        /// </summary>
        private string _currentRL = string.Empty;

        public ViewOrderLine(TortenexRelatedListEdit orderlineRL)
        {
            // Must run first so that LinesViewGrid exists before RefreshRLView inserts the list
            // into it.
            InitializeComponent();
            this._orderLineRL = orderlineRL;

            // A Self-relative binding from Visibility onto VisibiltyEx. This is how visibility
            // changes reach OnVisibilityExChanged.
            Binding b = new Binding() { Path = new PropertyPath(nameof(Visibility)), RelativeSource = new RelativeSource { Mode = RelativeSourceMode.Self } };
            this.SetBinding(VisibiltyExProperty, b);

            // start by building the top view
            RefreshRLView();

            // CleanUp removes this registration; root_Unloaded does not.
            ExtCtrNumberAddAndCloseMessage.Register(this, OnExtCtrNumberAddAndCloseMessage);
        }

        /// <summary>
        /// A true message clears both the line selection and the product selection, which closes
        /// both popups through their bindings, and then widens the lines area. Any exception raised
        /// along the way is discarded here.
        /// </summary>
        private void OnExtCtrNumberAddAndCloseMessage(bool info)
        {
            try
            {
                if (info)
                {
                    ClearSelectedLine();
                    ClearSelectedProductLine();
                    OpenHelicopterView();
                }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the lines list. It removes the previous ListView from the grid and drops its
        /// tap handlers, asks the related list for a fresh full build, and adopts the result's
        /// single child as the new ListView.
        /// </summary>
        public void RefreshRLView()
        {
            if (_linesListView != null && LinesViewGrid.Children.Contains(_linesListView))
            {
                LinesViewGrid.Children.Remove(_linesListView);
                // Handlers are removed before a new list is wired up, so the old list cannot keep
                // changing ShowDelete.
                _linesListView.RightTapped -= _linesListView_RightTapped;
                _linesListView.Tapped -= _linesListView_Tapped;
            }

            // The list is adopted only when the build is a StackPanel with exactly one child. Any
            // other result leaves _linesListView at its previous value.
            var stackPanel = _orderLineRL.buildFullRelatedList(true) as StackPanel;

            // this should be just for the view of lines for a product, choice, parent line, or order (not neighbor lines)
            if (stackPanel != null && stackPanel.Children.Count == 1)
            {
                _linesListView = stackPanel.Children[0] as ListView;
                _linesListView.RightTapped += _linesListView_RightTapped;
                _linesListView.Tapped += _linesListView_Tapped;
                // The child has to leave the StackPanel before LinesViewGrid can take it, because
                // a XAML element may have only one parent.
                stackPanel.Children.Clear();
                LinesViewGrid.Children.Add(_linesListView);
                // The old scroll viewer belonged to the old list. LinesViewGrid_LayoutUpdated
                // looks up the new one on the next layout pass.
                _mainScroll = null;
            }

            // These view settings are applied whether or not a new list was adopted.
            _orderLineRL.View.IsSwipeEnabled = true;
            _orderLineRL.View.ItemContainerStyle = Application.Current.Resources["SunriseOrderListItemNoBorderContainer"] as Style;
            _orderLineRL.View.NoLines = true;
        }

        /// <summary>
        /// A left tap on a line hides that line's delete affordance if it is showing. Taps on
        /// elements whose DataContext is not a VMOrderLine are ignored.
        /// </summary>
        private void _linesListView_Tapped(object sender, TappedRoutedEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (element.DataContext == null || !(element.DataContext is VMOrderLine))
            {
                return;
            }

            VMOrderLine line = (VMOrderLine)element.DataContext;
            if (line.ShowDelete)
            {
                line.ShowDelete = false;
            }
        }

        /// <summary>
        /// A right tap toggles the delete affordance on the tapped line.
        /// </summary>
        private void _linesListView_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (element.DataContext == null || !(element.DataContext is VMOrderLine))
            {
                return;
            }

            VMOrderLine line = (VMOrderLine)element.DataContext;
            line.ShowDelete = !line.ShowDelete;

            if (_order != null)
            {
                // Hides the affordance on every other line, so that at most one line of
                // SafeOrderLines shows it at a time.
                foreach (var ol in _order.SafeOrderLines)
                {
                    if (ol != line)
                    {
                        ol.ShowDelete = false;
                    }
                }
            }
        }

        private void ProductInfo_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Null-conditional access lets either id be null when the order has no account or
            // contract.
            string acctId = _order.Account?.Account?.id;
            string contractId = _order.OrderContract?.id;

            OrderProduct orderProd = (sender as FrameworkElement).DataContext as OrderProduct;

            ShowProductInfo(orderProd, acctId, contractId);
        }

        private SeltaVo.ViewModel.OrderManagement.VMOrder _order;
        private ProductInfoControl _prodInfoCtrl;

        public void ShowProductInfo(OrderProduct orderProd, string acctId, string contractId)
        {
            // Sizes the popup to the list area and anchors it to the window's right edge, just
            // above the totals tab. Example: grid 1200 wide with column 0 at 200 gives listWidth
            // 1000, and a 1400-wide window gives hOffset 400. With window height 900, h 700 and
            // ViewTab 40, vOffset is 160, so the popup ends at 860.
            var topBottomMargin = (this.myGrid.Margin.Top + this.myGrid.Margin.Bottom);
            double h = myGrid.ActualHeight - ViewTab.ActualHeight + topBottomMargin;
            var listWidth = (this.myGrid.ActualWidth -
                         this.myGrid.ColumnDefinitions[0].ActualWidth);
            // This product info popup subtracts only column 0 from the width. The entry panels
            // also subtract column 2.
            _prodInfoCtrl = new ProductInfoControl(orderProd, acctId,
                contractId, listWidth);
            _prodInfoCtrl.Height = h;
            _prodInfoCtrl.Width = listWidth;
            double hOffset = App.Window.Bounds.Width - listWidth;
            double vOffset = App.Window.Bounds.Height - h - this.ViewTab.ActualHeight;
            if (_prodInfoCtrl != null)
            {
                _prodInfoCtrl.OpenAsTaskPopup(hOffset, vOffset);
            }
        }

        /// <summary>
        /// Item-click path. A null item clears SelectedLine. Otherwise the line is selected in the
        /// ListView by its index in ItemsSource, and DisplayEntryPanel then reads that selection.
        /// </summary>
        private void OrderLine_Clicked(object sender, ItemClickEventArgs e)
        {
            VMOrderLine line = e.ClickedItem as VMOrderLine;

            if (line == null)
            {
                _order.SelectedLine = null;
                return;
            }

            IList<VMOrderLine> orderLineChildren = _linesListView.ItemsSource as IList<VMOrderLine>;
            _linesListView.SelectedIndex = orderLineChildren.IndexOf(line);
            DisplayEntryPanel();
        }

        /// <summary>
        /// Opens the product-line entry popup for vm. Restoring opacity 1 on the previously
        /// selected line undoes the 0 that DisplayEntryPanel or _order_PropertyChanged set on it. A
        /// null vm only clears SelectedLine.
        /// </summary>
        private void OpenOrderLineProductDataEntry(VMOrderLine vm)
        {
            if (_order.SelectedLine != null && vm != _order.SelectedLine)
            {
                _order.SelectedLine.BackGroundOpacity = 1;
            }

            _order.SelectedLine = vm;

            if (_order.SelectedLine == null)
            {
                return;
            }

            var topBottomMargin = (this.myGrid.Margin.Top + this.myGrid.Margin.Bottom);
            double h = myGrid.ActualHeight - ViewTab.ActualHeight + topBottomMargin;
            // Same sizing as ShowProductInfo, except that column 2 is also subtracted. Example:
            // grid 1200, column 0 at 200 and column 2 at 248 give a width of 752.
            var listWidth = (this.myGrid.ActualWidth -
                         this.myGrid.ColumnDefinitions[0].ActualWidth -
                         this.myGrid.ColumnDefinitions[2].ActualWidth);

            double hOffset = App.Window.Bounds.Width - listWidth;
            double vOffset = App.Window.Bounds.Height - h - this.ViewTab.ActualHeight;

            // The popup and panel are built only once. Later calls just refresh the panel that
            // already exists.
            if (_productEdgeSlideInPanel == null)
            {
                if (_productOrderLineEntryPanel == null)
                {
                    // The edit page is passed to DataEntryPage together with these order, product
                    // and identifier field names. Both entry panels use the same set.
                    var l = new HashSet<string>() { "order__v", "product__v", "product_identifier__v" };
                    DataEntryPage newPage = new DataEntryPage(this._orderLineRL.EditPage, l);
                    _productOrderLineEntryPanel = new OrderLineEntry(newPage, this, ClearSelectedProductLine);
                    _productOrderLineEntryPanel.Height = h;
                    _productOrderLineEntryPanel.Width = listWidth;
                }

                _productEdgeSlideInPanel = new TaskPanePopup(_productOrderLineEntryPanel);
                _productEdgeSlideInPanel.SetPosition(hOffset, vOffset);

                // Setting DataContext to the order makes the IsOpen binding track the order's
                // SelectedProductLine. A non-null value opens the popup and null closes it.
                _productEdgeSlideInPanel.popUp.DataContext = _order;
                _productEdgeSlideInPanel.popUp.SetBinding(Popup.IsOpenProperty, new Binding
                {
                    Path = new PropertyPath("SelectedProductLine"),
                    Converter = new ObjectToBoolean()
                });
            }

            // Called on every open, so a reused panel also renders the current line.
            _productOrderLineEntryPanel.Rendering();
        }

        /// <summary>
        /// Widens the lines area only when the order asks for that by default and neither entry
        /// popup is open.
        /// </summary>
        public void OpenOrderLineHelicopterView()
        {
            if (_order.OpenHelicopterViewByDefault)
            {
                if (_edgeSlideInPanel == null || !_edgeSlideInPanel.popUp.IsOpen)
                {
                    if (_productEdgeSlideInPanel == null || !_productEdgeSlideInPanel.popUp.IsOpen)
                    {
                        OpenHelicopterView();
                    }
                }
            }
        }

        private void OpenHelicopterView()
        {
            // A width of 0 means the grid has not been measured yet. In that case expansion waits
            // for MyGrid_SizeChanged.
            if (myGrid.ActualWidth == 0)
            {
                // we are called before the view is realized, so handle the size changed event
                myGrid.SizeChanged += MyGrid_SizeChanged;
            }
            else
            {
                // Expands only from the collapsed state, where LinesCanvas sits in column 2. The
                // list is moved into column 1, spans two columns, and is sized to the grid width
                // minus 30; a 1200-wide grid gives 1170.
                if (Grid.GetColumn(LinesCanvas) == 2)
                {
                    // make it span the entire width
                    Grid.SetColumn(LinesCanvas, 1);
                    // wrap around orderLines
                    Grid.SetColumnSpan(LinesCanvas, 2);

                    // set the margin - 5 for each side (orderLines grid), plus additional pixels so it lines up with the closed white space bar
                    var width = this.myGrid.ActualWidth - 30;
                    LinesCanvas.Width = width;
                    OrderLinesPanel.Width = width;
                    _linesListView.Width = width;
                    // Records the expanded state on the order. HandleFilterButtonClicked clears it
                    // again when collapsing.
                    _order.AreLinesExpanded = true;
                }
            }
        }

        /// <summary>
        /// A one-shot handler. The first event with a nonzero width expands the view and unhooks
        /// the handler, while zero-width events leave it attached.
        /// </summary>
        private void MyGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0)
            {
                OpenHelicopterView();
                myGrid.SizeChanged -= MyGrid_SizeChanged;
            }
        }

        /// <summary>
        /// Toggles between the expanded and collapsed layouts. Expanding works the same way as
        /// OpenHelicopterView.
        /// </summary>
        public void HandleFilterButtonClicked()
        {
            if (Grid.GetColumn(LinesCanvas) == 2)
            {
                // off the screen - Opened the Panel
                // make it span the entire width
                Grid.SetColumn(LinesCanvas, 1);
                // wrap around orderLines
                Grid.SetColumnSpan(LinesCanvas, 2);

                // set the margin - 5 for each side (orderLines grid), plus additional pixels so it lines up with the closed white space bar
                var width = this.myGrid.ActualWidth - 30;
                LinesCanvas.Width = width;
                OrderLinesPanel.Width = width;
                _linesListView.Width = width;
                _order.AreLinesExpanded = true;
            }
            else
            {
                // Open the Close Tab
                Grid.SetColumn(LinesCanvas, 2);
                // Collapses back to column 2. Clearing RLSelectedLine closes the line popup
                // through its binding.
                Grid.SetColumnSpan(LinesCanvas, 1);

                _order.RLSelectedLine = null;
                _order.SelectedLine = null;
                // This branch uses _mainScroll, which LinesViewGrid_LayoutUpdated sets from the
                // list's template.
                _mainScroll.HorizontalScrollMode = ScrollMode.Disabled;
                _mainScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                _order.AreLinesExpanded = false;
            }
        }

        /// <summary>
        /// Opens the order-line entry popup. Unlike the product version, it always widens the lines
        /// area before setting SelectedLine.
        /// </summary>
        private void OpenOrderLineDataEntry(VMOrderLine vm)
        {
            if (_order.SelectedLine != null && vm != _order.SelectedLine)
            {
                _order.SelectedLine.BackGroundOpacity = 1;
            }

            // already there?  Let it be
            OpenHelicopterView();

            _order.SelectedLine = vm;

            if (_order.SelectedLine == null)
            {
                return;
            }

            // Width and offsets are computed the same way as in OpenOrderLineProductDataEntry.
            var topBottomMargin = (this.myGrid.Margin.Top + this.myGrid.Margin.Bottom);
            double h = myGrid.ActualHeight - ViewTab.ActualHeight + topBottomMargin;
            var listWidth = (this.myGrid.ActualWidth -
                         this.myGrid.ColumnDefinitions[0].ActualWidth -
                         this.myGrid.ColumnDefinitions[2].ActualWidth);

            // Position it next to the list view
            double hOffset = App.Window.Bounds.Width - listWidth;
            double vOffset = App.Window.Bounds.Height - h - this.ViewTab.ActualHeight;

            if (_edgeSlideInPanel == null)
            {
                if (_orderLineEntryPanel == null)
                {
                    var l = new HashSet<string>() { "order__v", "product__v", "product_identifier__v" };
                    DataEntryPage newPage = new DataEntryPage(this._orderLineRL.EditPage, l);
                    _orderLineEntryPanel = new OrderLineEntry(newPage, this, ClearSelectedLine);
                    _orderLineEntryPanel.Height = h;
                    _orderLineEntryPanel.Width = listWidth;
                }

                _edgeSlideInPanel = new TaskPanePopup(_orderLineEntryPanel);
                _edgeSlideInPanel.SetPosition(hOffset, vOffset);

                // The IsOpen binding tracks RLSelectedLine, so ClearSelectedLine and
                // HandleFilterButtonClicked close this popup by setting it to null.
                _edgeSlideInPanel.popUp.DataContext = _order;
                _edgeSlideInPanel.popUp.SetBinding(Popup.IsOpenProperty, new Binding
                {
                    Path = new PropertyPath("RLSelectedLine"),
                    Converter = new ObjectToBoolean()
                });
            }

            _orderLineEntryPanel.Rendering();
        }

        /// <summary>
        /// Close callback for the line panel. Nulling RLSelectedLine closes the popup.
        /// </summary>
        private void ClearSelectedLine()
        {
            _order.RLSelectedLine = null;
            _order.SelectedLine = null;
        }

        /// <summary>
        /// Close callback for the product panel. It also takes the current product out of
        /// ProductSearch.SelectedProducts before clearing the product selection, and nulling
        /// SelectedProductLine closes the product popup.
        /// </summary>
        private void ClearSelectedProductLine()
        {
            if (_order.SelectedProduct != null)
            {
                if (_order.ProductSearch.SelectedProducts.Contains(_order.SelectedProduct))
                {
                    _order.ProductSearch.SelectedProducts.Remove(_order.SelectedProduct);
                }
            }
            _order.SelectedProduct = null;
            _order.SelectedProductLine = null;
            _order.SelectedLine = null;
        }

        /// <summary>
        /// Opens the entry panel for the ListView's selected item and does nothing when no item is
        /// selected.
        /// </summary>
        private void DisplayEntryPanel()
        {
            if (_linesListView.SelectedItem == null)
            {
                return;
            }

            VMOrderLine newItem = _linesListView.SelectedItem as VMOrderLine;
            // Opacity 0 marks the line as being edited. The open methods set it back to 1 once
            // another line is chosen.
            newItem.BackGroundOpacity = 0;

            // When the selection moves to a different line, the existing panel first accepts its
            // pending change. Only after that is the panel pointed at the new line.
            if (newItem != _order.SelectedLine && _orderLineEntryPanel != null)
            {
                _orderLineEntryPanel.TriggerLineChangeAccept();
            }
            OpenOrderLineDataEntry(newItem);
        }

        /// <summary>
        /// Product counterpart of DisplayEntryPanel. The pending change is accepted only when the
        /// new product line's product differs from the current SelectedLine's product.
        /// </summary>
        private void DisplayProductEntryPanel()
        {
            if (_order.SelectedProductLine == null)
                return;

            if (_order.SelectedLine != null && _order.SelectedProductLine.Product != _order.SelectedLine.Product && _productOrderLineEntryPanel != null)
            {
                _productOrderLineEntryPanel.TriggerLineChangeAccept();
            }
            OpenOrderLineProductDataEntry(_order.SelectedProductLine);
        }

        private void Group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events that only add or only remove an item, as happens when a selection is
            // first set or cleared, and re-selections of the same item.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 || e.AddedItems[0].Equals(e.RemovedItems[0]))
            {
                return;
            }

            // Rebuilds the brand list for the new group and then syncs the Brand combo box.
            // IndexOf yields -1, which means no selection, when the selected brand is absent.
            var ps = (base.DataContext as VMOrder).ProductSearch;
            ps.RebuildDisplay = true;
            ps.UpdateBrands(true);
            Brand.SelectedIndex = ps.Brands.IndexOf(ps.SelectedBrand);
            _order.SelectedLine = null;
        }

        /// <summary>
        /// Mirror of Group_SelectionChanged. A brand change rebuilds the groups and also clears
        /// RLSelectedLine.
        /// </summary>
        private void Brand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 || e.AddedItems[0].Equals(e.RemovedItems[0]))
            {
                return;
            }

            var ps = (base.DataContext as VMOrder).ProductSearch;
            if (ps != null)
            {
                ps.RebuildDisplay = true;
                ps.UpdateGroups(true);
                Group.SelectedIndex = ps.Groups.IndexOf(ps.SelectedGroup);
            }

            _order.RLSelectedLine = null;
            _order.SelectedLine = null;
        }

        /// <summary>
        /// Runs on every dropdown close, whether or not the selection changed, so choosing the
        /// all-products brand again still rebuilds the groups.
        /// </summary>
        private void Brand_DropDownClosed(object sender, object e)
        {
            var ps = (base.DataContext as VMOrder).ProductSearch;
            if (ps != null && ps.SelectedBrand == MProduct.ProductAll)
            {
                ps.RebuildDisplay = true;
                ps.UpdateGroups(true);
                Group.SelectedIndex = ps.Groups.IndexOf(ps.SelectedGroup);

                _order.RLSelectedLine = null;
                _order.SelectedLine = null;
            }
        }
        #region IMassDataEntry Implementation
        public VMBase GetSelectedItem()
        {
            // A set SelectedProduct means product mode, which returns the product line. Otherwise
            // the selected order line is returned.
            return _order.SelectedProduct == null ? _order.RLSelectedLine : _order.SelectedProductLine;
        }

        /// <summary>
        /// True while MoveUp or MoveDown runs. When navigation changes RLSelectedLine,
        /// _order_PropertyChanged skips TriggerLineChangeAccept.
        /// </summary>
        private bool _inMove = false;

        /// <summary>
        /// Moves the selection one entry up. Product mode delegates to ProductSearch. Otherwise it
        /// either steps within the kit-item list or moves RLSelectedLine to the previous open line,
        /// and _order_PropertyChanged then opens the entry panel.
        /// </summary>
        public bool MoveUp()
        {
            if (CanMoveUp())
            {
                _inMove = true;
                // The product-mode result is passed straight back. On success SelectedLine is
                // cleared before the product panel opens for the new product line.
                if (_order.SelectedProduct != null)
                {
                    if (_order.ProductSearch.MoveUp())
                    {
                        _order.SelectedLine = null;
                        DisplayProductEntryPanel();
                        _inMove = false;
                        return true;
                    }
                    else
                    {
                        _inMove = false;
                        return false;
                    }
                }

                // The open-lines path is taken when no kit-item list exists or its first item is
                // already reached. Any other case steps back inside the kit list.
                if (_nonFixedKitItemOrderLines == null || _nonFixedKitItemIndex == 0)
                {
                    // Only VMOrderLine display entries with IsSectionOpen count as navigable.
                    // Example: with open lines A, B and C and B selected, index 1 minus 1 selects
                    // A.
                    var orderLinesWithShowingChildren = _order.DisplayLines.Where(x => x is VMOrderLine orderLine && orderLine.IsSectionOpen).ToList();

                    var selectedOrderLine = _order.RLSelectedLine;
                    if (selectedOrderLine != null)
                    {
                        // CanMoveUp has already required a position above 0, so the index here
                        // stays in range.
                        var previousOne = orderLinesWithShowingChildren[orderLinesWithShowingChildren.IndexOf(selectedOrderLine) - 1];
                        _order.RLSelectedLine = (VMOrderLine)previousOne;
                        _linesListView.ScrollIntoView(_order.RLSelectedLine);
                        // Leaving for another order line resets the kit-item state to none, with
                        // index -1.
                        _nonFixedKitItemOrderLines = null;
                        _nonFixedKitItemIndex = -1;
                    }
                }
                else
                {
                    // Steps back inside the kit list and reopens the entry panel for the list's
                    // selected item.
                    _nonFixedKitItemIndex--;
                    DisplayEntryPanel();
                }

                _inMove = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of MoveUp toward the end of the lists. It also scrolls the main scroll viewer so
        /// the newly selected row is fully visible.
        /// </summary>
        public bool MoveDown()
        {
            if (CanMoveDown())
            {
                _inMove = true;
                if (_order.SelectedProduct != null)
                {
                    if (_order.ProductSearch.MoveDown())
                    {
                        _order.SelectedLine = null;
                        DisplayProductEntryPanel();

                        _inMove = false;
                        return true;
                    }
                    else
                    {
                        _inMove = false;
                        return false;
                    }
                }

                // The open-lines path is taken when no kit-item list exists or its last index is
                // already reached.
                if (_nonFixedKitItemOrderLines == null || _nonFixedKitItemIndex == _nonFixedKitItemOrderLines.Count() - 1)
                {
                    var orderLinesWithShowingChildren = _order.DisplayLines.Where(x => x is VMOrderLine orderLine && orderLine.IsSectionOpen).ToList();
                    var selectedOrderLine = _order.RLSelectedLine;
                    if (selectedOrderLine != null)
                    {
                        var nextOne = orderLinesWithShowingChildren[orderLinesWithShowingChildren.IndexOf(selectedOrderLine) + 1];
                        _order.RLSelectedLine = (VMOrderLine)nextOne;
                        _linesListView.ScrollIntoView(_order.RLSelectedLine);
                        // ScrollIntoView alone can leave the row's bottom cut off, so its bounds
                        // are measured relative to _mainScroll.
                        if (_mainScroll != null)
                        {
                            // Update the selected member and corresponding coordinate values
                            if (_linesListView.ContainerFromItem(_order.RLSelectedLine) is FrameworkElement selectedContainer)
                            {
                                // Bring the first width pixels of the selected member into view.
                                var transform = selectedContainer.TransformToVisual(_mainScroll);
                                Windows.Foundation.Point position = transform.TransformPoint(new Windows.Foundation.Point(0, 0));

                                Windows.Foundation.Rect selectedContainerViewportRect = new Windows.Foundation.Rect(position,
                                                                             new Windows.Foundation.Size(
                                                                                 selectedContainer.ActualWidth,
                                                                                 selectedContainer.ActualHeight));
                                // The scroll amount is the part of the row below the viewport.
                                // Example: a row at y 500 that is 60 tall ends at 560, and a
                                // viewer 520 high gives 40, so the vertical offset grows by 40. No
                                // scroll happens at 0 or less.
                                double yOffset = selectedContainerViewportRect.Bottom - _mainScroll.ActualHeight;
                                if (yOffset > 0)
                                {
                                    _mainScroll.ChangeView(null, _mainScroll.VerticalOffset + yOffset, null);
                                }
                            }
                        }
                        _nonFixedKitItemOrderLines = null;
                        _nonFixedKitItemIndex = -1;
                    }
                }
                else
                {
                    _nonFixedKitItemIndex++;
                    DisplayEntryPanel();
                }
                _inMove = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Product mode asks ProductSearch. Otherwise it returns true for a kit index above 0, or
        /// for a selected line whose position among the open lines is above 0. A line missing from
        /// that list has position -1 and returns false.
        /// </summary>
        public bool CanMoveUp()
        {
            if (_order.SelectedProduct != null)
                return _order.ProductSearch.CanMoveUp();

            if (_nonFixedKitItemOrderLines != null)
            {
                if (_nonFixedKitItemIndex > 0)
                    return true;
            }

            var orderLinesWithShowingChildren = _order.DisplayLines.Where(x => x is VMOrderLine orderLine && orderLine.IsSectionOpen).ToList();
            var selectedOrderLine = _order.RLSelectedLine;
            if (selectedOrderLine != null)
            {
                int curPos = orderLinesWithShowingChildren.IndexOf(selectedOrderLine);
                return curPos > 0;
            }

            return false;
        }

        /// <summary>
        /// Product mode asks ProductSearch. Otherwise it returns true for a kit index before the
        /// last one, or for a selected line whose position is below the last index of the open
        /// lines.
        /// </summary>
        public bool CanMoveDown()
        {
            if (_order.SelectedProduct != null)
                return _order.ProductSearch.CanMoveDown();

            if (_nonFixedKitItemOrderLines != null)
            {
                if (_nonFixedKitItemIndex < _nonFixedKitItemOrderLines.Count() - 1)
                    return true;
            }
            var orderLinesWithShowingChildren = _order.DisplayLines.Where(x => x is VMOrderLine orderLine && orderLine.IsSectionOpen).ToList();
            var selectedOrderLine = _order.RLSelectedLine;
            if (selectedOrderLine != null)
            {
                int curPos = orderLinesWithShowingChildren.IndexOf(selectedOrderLine);
                return curPos < orderLinesWithShowingChildren.Count() - 1;
            }

            return false;
        }

        /// <summary>
        /// Accepts -1, which clears the selection, up to Items.Count - 1. Example: with 5 items, -1
        /// and 0 to 4 are set and return true, while 5 returns false.
        /// </summary>
        public bool SetSelectedIndex(int index)
        {
            if (index < _linesListView.Items.Count && index >= -1)
            {
                _linesListView.SelectedIndex = index;
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetSelectedIndex()
        {
            return _linesListView.SelectedIndex;
        }
        #endregion

        /// <summary>
        /// Runs only when DataContext is a VMOrder. It captures the order and subscribes to its
        /// changes, and CleanUp and root_Unloaded undo those subscriptions.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if ((!(base.DataContext as VMOrder == null)))
            {
                _order = (VMOrder)base.DataContext;

                _order.PropertyChanged += _order_PropertyChanged;
                _order.DeliveryDates.CollectionChanged += DeliveryDates_CollectionChanged;
                this._orderLineRL.View.IsSwipeEnabled = true;

                // Set a default value for the Product Search String
                if (!String.IsNullOrEmpty(_order.ProductSearch?.SearchString))
                {
                    SearchString.Text = _order.ProductSearch?.SearchString;
                }

                // Each layout flag adds one field to the totals strip. The fields appear in the
                // order of these checks: quantity, list amount, discount, net amount, profit.
                DescribeOrderPageConfig orderPage = _order.DescrPageControl as DescribeOrderPageConfig;

                var isVisible = false;

                if (orderPage.IsOrderTotalQuantityOnLayout)
                {
                    AddRunElements("order_total_quantity__v");
                    isVisible = true;
                }

                if (orderPage.IsOrderListAmountOnLayout)
                {
                    AddRunElements("order_list_amount__v");
                    isVisible = true;
                }

                if (orderPage.IsOrderTotalDiscountOnLayout)
                {
                    AddRunElements("order_total_discount__v");
                    isVisible = true;
                }

                if (orderPage.IsOrderNetAmountOnLayout)
                {
                    AddRunElements("order_net_amount__v");
                    isVisible = true;
                }

                if (orderPage.IsOrderTotalProfitOnLayout)
                {
                    AddRunElements("order_total_profit__v");
                    isVisible = true;
                }

                // The totals tab is collapsed when no flag is set. Its height is part of every
                // popup size and offset computation.
                ViewTab.Visibility = isVisible ?
                    Microsoft.UI.Xaml.Visibility.Visible :
                    Microsoft.UI.Xaml.Visibility.Collapsed;

                // Lets OrderLines_CollectionChanged refresh the line panel's up/down buttons
                // whenever the filtered lines change.
                _order.FilteredLines.CollectionChanged += OrderLines_CollectionChanged;
                // Clears any selected line left over from before this view was loaded.
                InitCurrentView();
            }
        }

        /// <summary>
        /// Does nothing if no product info popup has been opened.
        /// </summary>
        public void CloseProdInfoPopup()
        {
            if (_prodInfoCtrl != null)
            {
                _prodInfoCtrl.ClosePopup();
            }
        }

        /// <summary>
        /// Reverses everything the constructor and Loaded attached, and tears down both popups and
        /// both panels. The null checks let it run even if Loaded never captured an order or no
        /// panel was ever opened.
        /// </summary>
        public void CleanUp()
        {
            if (_order != null)
            {
                _order.PropertyChanged -= _order_PropertyChanged;
                if (_order.DeliveryDates != null)
                {
                    _order.DeliveryDates.CollectionChanged -= DeliveryDates_CollectionChanged;
                }

                if (_order.FilteredLines != null)
                {
                    _order.FilteredLines.CollectionChanged -= OrderLines_CollectionChanged;
                }
            }

            if (_edgeSlideInPanel != null)
            {
                _edgeSlideInPanel.Cleanup();
            }
            if (_productEdgeSlideInPanel != null)
            {
                _productEdgeSlideInPanel.Cleanup();
            }

            if (_orderLineEntryPanel != null)
            {
                _orderLineEntryPanel.CleanUp();
            }

            if (_productOrderLineEntryPanel != null)
            {
                _productOrderLineEntryPanel.CleanUp();
            }

            if (_prodInfoCtrl != null)
            {
                _prodInfoCtrl.ClosePopup();
            }

            if (_linesListView != null)
            {
                _linesListView.RightTapped -= _linesListView_RightTapped;
                _linesListView.Tapped -= _linesListView_Tapped;
            }

            // Pairs with the registration in the constructor.
            ExtCtrNumberAddAndCloseMessage.UnRegister(this, OnExtCtrNumberAddAndCloseMessage);
        }

        /// <summary>
        /// The central reaction to order property changes. Each case below reads the order's
        /// current value rather than the event arguments.
        /// </summary>
        private void _order_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new RLSelectedLine marks the line as being edited and accepts pending edits on the
            // previous line, except during MoveUp or MoveDown. It then opens the line's entry
            // panel.
            if (e.PropertyName == "RLSelectedLine")
            {
                if (_order.RLSelectedLine != null)
                {
                    VMOrderLine newOne = _order.RLSelectedLine;
                    newOne.BackGroundOpacity = 0;
                    if (newOne != _order.SelectedLine && _orderLineEntryPanel != null && !_inMove)
                    {
                        _orderLineEntryPanel.TriggerLineChangeAccept();
                    }
                    // The line's SelectedColumnField is moved onto this control and then cleared
                    // on the line, so it is handed over only once.
                    if (!string.IsNullOrEmpty(newOne.SelectedColumnField))
                    {
                        this.SelectedColumnField = newOne.SelectedColumnField;
                        newOne.SelectedColumnField = null;
                    }
                    OpenOrderLineDataEntry(newOne);
                }
            }
            else if (e.PropertyName == "ReloadEntryButtons")
            {
                // ReloadEntryButtons works as a one-shot request. It is handled and then reset to
                // false, and that reset raises this event again with false, which does nothing.
                if (_order.ReloadEntryButtons)
                {
                    if (_orderLineEntryPanel != null)
                    {
                        _orderLineEntryPanel.UpdateUpDownButtons();
                    }

                    if (_productOrderLineEntryPanel != null)
                    {
                        _productOrderLineEntryPanel.UpdateUpDownButtons();
                    }
                    _order.ReloadEntryButtons = false;
                }
            }
            else if (e.PropertyName == "DisplayProductEntryPanel")
            {
                // Resetting the flag before acting means the event raised by the reset does
                // nothing. The panel opens later at low UI priority, and only when both the
                // product and its product line are set.
                if (_order.DisplayProductEntryPanel)
                {
                    _order.DisplayProductEntryPanel = false;
                    if (_order.SelectedProduct != null && _order.SelectedProductLine != null)
                    {
                        ThreadingUtil.ForceOnUILow(() => { OpenOrderLineProductDataEntry(_order.SelectedProductLine); });
                    }
                }
            }
            else if (e.PropertyName == "SelectedProduct")
            {
                // Keeps the newly selected product visible in the products list.
                if (_order.SelectedProduct != null)
                {
                    productsView.ScrollIntoView(_order.SelectedProduct);
                }
            }
        }

        /// <summary>
        /// Rebuilds the related list's header only when items are added without any removed and
        /// DeliveryDates then holds exactly one entry. Example: adding to an empty list leaves a
        /// count of 1 and rebuilds, while adding a second date does not.
        /// </summary>
        private void DeliveryDates_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                if (e.OldItems == null || e.OldItems.Count == 0)
                {
                    if (_order.DeliveryDates.Count == 1)
                    {
                        ((OrderLineRelatedList)_orderLineRL).SetupHeader();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the line panel's up/down buttons in step with the filtered lines, but only while
        /// the line popup is open.
        /// </summary>
        private void OrderLines_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_edgeSlideInPanel != null && _edgeSlideInPanel.popUp != null && _edgeSlideInPanel.popUp.IsOpen)
            {
                _orderLineEntryPanel.UpdateUpDownButtons();
            }
        }

        /// <summary>
        /// Appends one label and value pair to the totals strip for an order field. Nothing is
        /// added when the metadata has no definition for the field.
        /// </summary>
        private void AddRunElements(string name)
        {
            var field = _metadataProvider.GetFieldDefn("order__v", name, true);

            if (field != null)
            {
                // Only the first field gets no spacer in front of it.
                if (this.OrderTotalFields.Inlines.Count > 0)
                {
                    this.OrderTotalFields.Inlines.Add(XamlReader.Load(RUN3) as Microsoft.UI.Xaml.Documents.Run);
                }
                // The label is XML-escaped before being put into markup, so characters such as &
                // or < cannot break parsing. Example: Net & Gross becomes Net &amp; Gross.
                this.OrderTotalFields.Inlines.Add(XamlReader.Load(RUN1.Replace("{0}", System.Security.SecurityElement.Escape(field.Label))) as Microsoft.UI.Xaml.Documents.Run);
                // The field name becomes part of the converter parameter, so the value is looked
                // up as order__v followed by that name.
                this.OrderTotalFields.Inlines.Add(XamlReader.Load(RUN2.Replace("{0}", field.Name)) as Microsoft.UI.Xaml.Documents.Run);
            }
        }

        /// <summary>
        /// Kit-item navigation state used by MoveUp, MoveDown, CanMoveUp and CanMoveDown. Moving to
        /// another order line resets it to null and -1.
        /// </summary>
        private IEnumerable<VMOrderLine> _nonFixedKitItemOrderLines;
        private int _nonFixedKitItemIndex;

        private SeltaVo.Model.MAssortment _selectedAssortMent;

        /// <summary>
        /// Detaches the collection handlers, forces both popups closed and drops the search timer.
        /// The order's PropertyChanged handler and the message registration stay until CleanUp
        /// runs.
        /// </summary>
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_order != null && _order.FilteredLines != null)
            {
                _order.FilteredLines.CollectionChanged -= OrderLines_CollectionChanged;
            }

            if (_edgeSlideInPanel != null)
            {
                _edgeSlideInPanel.popUp.IsOpen = false;
            }

            if (_productEdgeSlideInPanel != null)
            {
                _productEdgeSlideInPanel.popUp.IsOpen = false;
            }

            if (_order != null && _order.DeliveryDates != null)
            {
                _order.DeliveryDates.CollectionChanged -= this.DeliveryDates_CollectionChanged;
            }

            // Unhooking Tick before dropping the timer keeps a pending tick from writing the
            // search string after unload.
            if (_delayedTextChangedTimer != null)
            {
                _delayedTextChangedTimer.Tick -= this.DelayedTextChangedTimer_Tick;
                _delayedTextChangedTimer = null;
            }
        }

        /// <summary>
        /// Minimum width for the list header and items presenter. UserControl_SizeChanged computes
        /// it, LinesViewGrid_LayoutUpdated applies it, and it stays null until the first size
        /// change.
        /// </summary>
        private double? _minColWidth;

        // Listen for when the size changes - this happens when the window size changes, including the initial size set
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //this seems to happen when opening the order and calling OpenOrderLineHelicopterView before Open has the DataContext set
            if (_order == null)
            {
                // Takes the order here too, so the layout work below can run before Loaded.
                _order = base.DataContext as VMOrder;
            }

            OrderLineRelatedList orderLineRL = (OrderLineRelatedList)_orderLineRL;
            // The minimum is the larger of the rest-columns width and the room left after the
            // first column. Example: grid 1200, first column 250 and rest 800 give max(800, 920) =
            // 920.
            _minColWidth = Math.Max(orderLineRL.RestColumnsWidth, (int)this.myGrid.ActualWidth - 30 - orderLineRL.FirstColumnWidth);
            // Column 2 gets the first column width minus 2, so 250 becomes 248.
            this.myGrid.ColumnDefinitions[2].Width = new GridLength(orderLineRL.FirstColumnWidth - 2);

            var topBottomMargin = (this.myGrid.Margin.Top + this.myGrid.Margin.Bottom);
            double h = myGrid.ActualHeight - ViewTab.ActualHeight + topBottomMargin;
            var listWidth = (this.myGrid.ActualWidth -
                         this.myGrid.ColumnDefinitions[0].ActualWidth -
                         this.myGrid.ColumnDefinitions[2].Width.Value);

            double hOffset = App.Window.Bounds.Width - listWidth;
            double vOffset = App.Window.Bounds.Height - h - this.ViewTab.ActualHeight;

            // Panels and popups that already exist are resized and repositioned to follow the new
            // window size.
            if (_orderLineEntryPanel != null)
            {
                _orderLineEntryPanel.Height = h;
                _orderLineEntryPanel.Width = listWidth;
            }
            if (_productOrderLineEntryPanel != null)
            {
                _productOrderLineEntryPanel.Height = h;
                _productOrderLineEntryPanel.Width = listWidth;
            }

            if (_edgeSlideInPanel != null)
            {
                _edgeSlideInPanel.SetPosition(hOffset, vOffset);
            }
            if (_productEdgeSlideInPanel != null)
            {
                _productEdgeSlideInPanel.SetPosition(hOffset, vOffset);
            }

            // make it span the entire width
            var width = this.myGrid.ActualWidth - 30;
            // Lines area width is the grid width minus 30, as in the expanded layout.
            LinesCanvas.Width = width;
            OrderLinesPanel.Width = width;
            _linesListView.Width = width;

            // The list height follows the first grid row but is capped at the grid's own height.
            // Example: a row of 2400 in a 900 grid gives 900.
            double height = this.myGrid.RowDefinitions[0].ActualHeight;
            // this seems to happen on a TrashButtonIcon click where the main view is reset with a giant list of elements rather than the multiple lines on the open order screen.
            if (height > this.myGrid.ActualHeight)
            {
                height = this.myGrid.ActualHeight;
            }
            OrderLinesPanel.Height = height;
            _linesListView.Height = height;
            _linesListView.MaxHeight = height;
        }

        /// <summary>
        /// Taken from the related list in RefreshRLView. The layout and navigation methods use it
        /// without a null check.
        /// </summary>
        private ListView _linesListView;

        /// <summary>
        /// Runs on every layout pass. It looks up the list's scroll viewer each time, so
        /// _mainScroll always follows the current template.
        /// </summary>
        private void LinesViewGrid_LayoutUpdated(object sender, object e)
        {
            if (_linesListView == null)
            {
                return;
            }

            _mainScroll = _linesListView.GetFirstDescendantOfType<ScrollViewer>();
            if (_mainScroll == null)
            {
                return;
            }

            double width;
            double height;

            // Applies the width computed on the last size change, so the header and the rows
            // scroll horizontally as one unit.
            if (_minColWidth != null && _mainScroll != null)
            {
                var scrollHeader = _mainScroll.TopHeader as Grid;
                if (scrollHeader != null)
                {
                    scrollHeader.MinWidth = (double)_minColWidth;
                }

                var itemsPresenter = Utility.ViewUtils.FindChildControl<ItemsPresenter>(_linesListView, "ScrollViewerItemsPresenter");
                if (itemsPresenter != null)
                {
                    itemsPresenter.MinWidth = (double)_minColWidth;
                }
            }

            // Sizing is skipped until the grid has been measured.
            if ((int)this.myGrid.ActualWidth == 0)
            {
                return;
            }

            width = this.myGrid.ActualWidth - 30;

            // Horizontal scrolling is off while collapsed in column 2 and automatic while
            // expanded.
            int col = Grid.GetColumn(LinesCanvas);
            if (col == 2)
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
                    _mainScroll.HorizontalScrollMode = Microsoft.UI.Xaml.Controls.ScrollMode.Auto;
                    _mainScroll.HorizontalScrollBarVisibility = Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Auto;
                }
            }

            // Height is capped the same way as in UserControl_SizeChanged.
            height = this.myGrid.RowDefinitions[0].ActualHeight;
            // this seems to happen on a TrashButtonIcon click where the main view is reset with a giant list of elements rather than the multiple lines on the open order screen.
            if (height > this.myGrid.ActualHeight)
            {
                height = this.myGrid.ActualHeight;
            }

            _linesListView.Width = width;
            _linesListView.Height = height;
            _linesListView.MaxHeight = height;
        }

        private bool _isScrolling;
        /// <summary>
        /// Scroll viewer inside _linesListView. RefreshRLView resets it to null, and the layout
        /// pass sets it again.
        /// </summary>
        private ScrollViewer _mainScroll;

        /// <summary>
        /// Runs the search's add-selected command with no parameter. Nothing happens when the
        /// sender is not a button or its DataContext is not an OrderProductSearch.
        /// </summary>
        private void AddSelectedBtn_Clicked(object sender, RoutedEventArgs routedEventArgs)
        {
            Button btn = sender as Button;

            if (btn == null)
                return;

            var productSearch = (btn.DataContext as OrderProductSearch);
            if (productSearch == null)
            {
                return;
            }

            productSearch.AddSelectedCommand.Execute(null);
        }

        /// <summary>
        /// Swaps the selected product for the clicked one in ProductSearch.SelectedProducts and
        /// then opens its product line. When the product is not valid for a product line, the
        /// method stops after that swap.
        /// </summary>
        private void ProductClicked(object sender, RoutedEventArgs e)
        {
            OrderProduct op = (sender as Button).DataContext as OrderProduct;
            if (op == null)
            {
                return;
            }
            // If the user switches selected product
            if (_order.SelectedProduct != null && _order.SelectedProduct != op)
            {
                // Remove the previous product is selected
                if (_order.ProductSearch.SelectedProducts.Contains(_order.SelectedProduct))
                {
                    _order.ProductSearch.SelectedProducts.Remove(_order.SelectedProduct);
                }
            }

            if (!_order.ProductSearch.SelectedProducts.Contains(op))
            {
                _order.ProductSearch.SelectedProducts.Add(op);
            }

            if (!_order.ProductSearch.IsValidForProductLine(op))
                return;
            // The move list is rebuilt before the product line changes, so up/down navigation
            // starts from the current products.
            _order.ProductSearch.RebuildMoveUpDownList();
            var ppl = _order.ProductSearch.GetValidProductLine(op);

            // Sets the product line on the search. DisplayProductEntryPanel then reads it back as
            // SelectedProductLine.
            _order.ProductSearch.ChangeSelectedProductLine(op, ppl);
            DisplayProductEntryPanel();
        }

        /// <summary>
        /// Debounces the search box. Each keystroke restarts a 250 ms timer, so quickly typing abc
        /// produces one search update with abc.
        /// </summary>
        private void SearchString_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_delayedTextChangedTimer != null)
            {
                _delayedTextChangedTimer.Stop();
            }

            // The timer is created once and reused for every later keystroke.
            if (_delayedTextChangedTimer == null)
            {
                _delayedTextChangedTimer = new DispatcherTimer();
                _delayedTextChangedTimer.Tick += DelayedTextChangedTimer_Tick;
                _delayedTextChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            }

            _delayedTextChangedTimer.Start();
        }

        private DispatcherTimer _delayedTextChangedTimer;

        /// <summary>
        /// Stops itself so each pause in typing pushes the text only once.
        /// </summary>
        private void DelayedTextChangedTimer_Tick(object sender, object e)
        {
            (sender as DispatcherTimer).Stop();

            if (_order != null && _order.ProductSearch != null)
            {
                _order.ProductSearch.SearchString = SearchString.Text;
            }
        }

        /// <summary>
        /// Holds the column field that a newly selected line handed over in _order_PropertyChanged.
        /// The line's own copy is cleared at the same moment.
        /// </summary>
        public string SelectedColumnField { get; set; }
    }
}
