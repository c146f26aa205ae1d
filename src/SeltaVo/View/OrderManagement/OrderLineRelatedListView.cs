/*
 * Builds an order's line list as a table with a frozen first column and a scrolling rest.
 * SetupHeader lays out both header parts and records the column widths. buildRelatedListForView
 * then parses XAML, built as XElement trees, into DataTemplates and gives a BundleLineSelector
 * separate templates for order lines, bundle lines and bundle separators. Rows come from the order
 * view model's DisplayLines, which BindItemsSource and RowsCount rebuild, and header clicks update
 * CurrentSortColumn and pass it back to the view model through Sort. The header and both row
 * templates walk DescribeControl.PageFields with the same hide, skip and cap rules, so their
 * column indices line up, and in the full view with new split mode on, Auto-width groups add
 * per-delivery-date quantities, free goods and delivery discounts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CommonServiceLocator;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Utils;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Resources;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderLineRelatedListView : TortenexRelatedList
    {
        /// <summary>
        /// Resolved through the service locator when the view is constructed. Only SetupHeader
        /// reads it, to fetch the delivery_quantity__v definition whose label heads the
        /// split-quantity group.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Declared as the conv prefix on the root of each row and separator template, so XAML
        /// handed to XamlReader.Load can refer to types in that namespace.
        /// </summary>
        protected XNamespace ConverterNamespace = "using:SeltaVo.View.Converter";

        private DataTemplate _signaturePageOrderLine;

        /// <summary>
        /// Declared as the ord prefix only on the two bundle separator templates.
        /// </summary>
        protected XNamespace OrderManagementNamespace = "using:SeltaVo.View.OrderManagement";

        /// <summary>
        /// Both header grids are registered under this group name with HeightSynchronizeHelper; the
        /// name only has to be the same for the two calls at the end of SetupHeader.
        /// </summary>
        const string HeaderGroupName = "OrderLineRelatedListViewHeader";

        /// <summary>
        /// Width of the frozen header column as GetColumnWidth returned it, before SetupHeader adds
        /// one unit. BundleFirstColumnSeparatorTemplate casts it to int, so a width of 180.6
        /// becomes a 180-wide grid.
        /// </summary>
        private double _firstColumnWidth;

        /// <summary>
        /// Sum of the fixed widths of the scrolling header's field columns, taken as each column is
        /// added. Auto group columns add nothing, and a delivery discount column counts at its
        /// fixed width even though SetupHeader switches it to Auto right after. For field columns
        /// of 150, 120 and 200 the separator grid is 470 wide.
        /// </summary>
        private double _restColumnWidth;

        /// <summary>
        /// The view model passed here is kept in _order for the signing and call-report checks; the
        /// rows, the header and most templates read DataContext.BaseDataContext instead.
        /// </summary>
        public OrderLineRelatedListView(VMOrder vm)
        {
            _order = vm;
            // The view model is initialised before use because the templates and header read its
            // parameters and delivery dates. RefreshDataContextAndRowCount does the same for a
            // replacement order.
            if (!_order.Initialized)
            {
                _order.PostInitInstance();
            }

            ToSetHeight = false;
        }

        /// <summary>
        /// Read for ForSign and for the ParentCallReport parameter by IsViewableFromRL, ToHide,
        /// GetDefaultSortColumn and the frozen-column template. Only the constructor and
        /// RefreshDataContextAndRowCount assign it.
        /// </summary>
        private VMOrder _order;

        protected override bool IsViewableFromRL(SObject sObject)
        {
            // Lines of an order that belongs to a call report cannot be opened from this list.
            if (_order.Parameters.ContainsKey("ParentCallReport"))
                return false;
            // For any other order the base rule decides whether the record can be opened.
            return base.IsViewableFromRL(sObject);
        }
        
        /// <summary>
        /// Builds the full list: a StackPanel holding the list view and, when there are no lines, a
        /// no-records text below it. _isFullListView stays true only while this method runs, so the
        /// header and templates created inside it drop the four-column cap and may add the per-date
        /// groups.
        /// </summary>
        internal override FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
            _isFullListView = isFullListView;
            // _rlControl and _rl are replaced on every call, so a second call builds a new panel
            // and list view instead of reusing the old ones.
            _rlControl = new StackPanel();
            _rl = new TortenexListView2 {IsSwipeEnabled = false};
            _rl.Margin = new Thickness(0, 2, 0, 0);
            // The list may grow 1200 units beyond the window height.
            _rl.MaxHeight = App.Window.Bounds.Height + (1200);
            // The borderless order container style is looked up by key; because of the as cast, a
            // missing or non-Style resource yields null.
            _rl.ItemContainerStyle = Application.Current.Resources["SunriseOrderListItemNoBorderContainer"] as Style;
            _rl.NoLines = true;
            _rl.Style = Application.Current.Resources["SunriseTortenexListView2View"] as Style;
            _rl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            _rlFullLoadedEventHandled = true;
            _rl.Loaded += rl_fullLoaded;
            // The header is set up before buildRelatedListForView because the templates depend on
            // the column widths it computes.
            SetupHeader();
            // The list view goes into the panel first, so the no-records text added later sits
            // below it.
            _rlControl.Children.Add(_rl);
            buildRelatedListForView();
            BindItemsSource();
            // The no-records text is added when there is no order view model or it has no display
            // lines.
            if (DataContext.BaseDataContext is not VMOrder vmOrder || vmOrder.DisplayLines.Count == 0)
            {
                // The no-records text is decided only at build time; later rebinds neither add nor
                // remove it here.
                _noRecordsCtrl = buildNoRecordsText();
                _rlControl.Children.Add(_noRecordsCtrl);
            }
            // The flag is reset once the build is done, so templates or headers built later use
            // the short column limit.
            _isFullListView = false;
            _rlControlLoadedEventHandled = true;
            _rlControl.Loaded += _rlControl_Loaded;
            return _rlControl;
        }

        /// <summary>
        /// Creates a list view for the base class's data-list path. Unlike buildFullRelatedList it
        /// uses RelatedListListViewItemStyle, single selection routed to
        /// RelatedList_SelectionChanged and a 15-unit empty footer, and it sets neither NoLines nor
        /// a header.
        /// </summary>
        protected override TortenexListView PrepareDataListView()
        {
            var rl = new TortenexListView2
            {
                IsSwipeEnabled = false,
                Margin = new Thickness(0, 2, 0, 0),
                ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
                Style = Application.Current.Resources["SunriseTortenexListView2View"] as Style,
                MaxHeight = App.Window.Bounds.Height + (1200),
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            rl.Footer = new Grid()
            {
                Height = 15, // Additional space exists between total and action buttons.
            };

            // rl_Loaded is wired here, while the full build wires rl_fullLoaded instead.
            rl.Loaded += rl_Loaded;
            rl.SelectionMode = ListViewSelectionMode.Single;
            rl.SelectionChanged += RelatedList_SelectionChanged;
            return rl;
        }

        public override FrameworkElement buildRelatedListUI()
        {
            // _rl is checked for null only after the base build, and the borderless style is
            // applied only when a list view exists.
            var ret = base.buildRelatedListUI();
            if (_rl != null)
            {
                // The base UI build applies its own container style. The borderless order style is
                // reapplied afterwards so this list keeps its look.
                _rl.ItemContainerStyle = Application.Current.Resources["SunriseOrderListItemNoBorderContainer"] as Style;
                _rl.NoLines = true;
            }
            return ret;
        }

        /// <summary>
        /// The sort parameter is stored on the order view model before BindItemsSource rebuilds the
        /// display lines. The header click handler passes its own CurrentSortColumn instance here,
        /// so the view model holds that same object.
        /// </summary>
        internal override void Sort(RelatedlistSortCmdParam param)
        {
            (DataContext.BaseDataContext as VMOrder).RelatedlistSortCmdParam = param;
            BindItemsSource();
        }
        /// <summary>
        /// Rebuilds the order's display lines and binds them once. Without a DataContext, or when
        /// its BaseDataContext is not a VMOrder, nothing is rebuilt or bound.
        /// </summary>
        internal override void BindItemsSource()
        {
            if(DataContext == null)
            {
                return;
            }
            VMOrder vmOrder = DataContext.BaseDataContext as VMOrder;
            if (vmOrder == null) return;
            // The display lines are rebuilt on every bind. ItemsSource is assigned only while
            // empty, so the list keeps the first DisplayLines instance it was given.
            vmOrder.RebuildDisplayItems(true);
            if (View.ItemsSource == null)
            {
                View.ItemsSource = vmOrder.DisplayLines;
            }
        }
        public override void RefreshDataContextAndRowCount(VMBase vmbase)
        {            
            // Other view model types are ignored: the stored order is not replaced and the base
            // refresh is not run.
            if (vmbase is VMOrder order)
            {
                // _order is swapped before initialisation and before the base refresh, so ToHide
                // and GetDefaultSortColumn read the new order from this point on.
                _order = order;
                if (!_order.Initialized)
                {
                    _order.PostInitInstance();
                }

                base.RefreshDataContextAndRowCount(vmbase);
            }
        }

       

        /// <summary>
        /// Reading the count rebuilds the display lines. Only order lines that are not bundle lines
        /// are counted, so separators and bundle lines never add to it.
        /// </summary>
        public override int RowsCount
        {
            // With no VMOrder in the DataContext the count is 0 and no rebuild happens.
            get
            {
                int rowsCount = 0;
                if (DataContext.BaseDataContext is VMOrder vmOrder)
                {
                    // Rebuilding here keeps the count in step with the current lines, at the cost
                    // of a rebuild on each read.
                    vmOrder.RebuildDisplayItems(true);
                    // Example: display lines holding two plain order lines and a bundle of three
                    // bundle lines give a count of 2.
                    rowsCount = vmOrder.DisplayLines.Count(x => x is MOrderLine orderLine && !orderLine.IsBundleLine);
                }
                return rowsCount;
            }
        }

        /// <summary>
        /// Installs template selectors for the scrolling rows and the frozen column. ItemTemplate
        /// is cleared first because a set ItemTemplate takes precedence over ItemTemplateSelector
        /// in an items control. Each template is built as an XElement tree and parsed with
        /// XamlReader.Load, which creates a new DataTemplate on each call.
        /// </summary>
        internal override void buildRelatedListForView()
        {
            // Both the row and frozen-column selectors get separate template instances for normal
            // and bundle lines, even though the XAML comes from the same builder.
            _rl.ItemTemplate = null;
            var bundleTemplateSelector = new BundleLineSelector();

            // LineItemTemplate reads the current page fields, ToHide and _isFullListView each time
            // it is called, so the two row templates built here have the same columns.
            var normalItemTemplate = LineItemTemplate();
            bundleTemplateSelector.OrderLineTemplate = XamlReader.Load(normalItemTemplate.ToString()) as DataTemplate;

            var bundleLineItemTemplate = LineItemTemplate();
            bundleTemplateSelector.BundleOrderLineTemplate =
                XamlReader.Load(bundleLineItemTemplate.ToString()) as DataTemplate;

            // The separator for the scrolling part is an empty band as wide as _restColumnWidth.
            var separatorTemplate = BundleSeparatorTemplate();
            bundleTemplateSelector.BundleSeparatorTemplate =
                XamlReader.Load(separatorTemplate.ToString()) as DataTemplate;

            // The selector receives all three templates; BundleLineSelector decides which one each
            // item gets.
            _rl.ItemTemplateSelector = bundleTemplateSelector;

            // The frozen column is cleared the same way before its own selector, built from the
            // first-column templates, is set.
            _rl.LeftColumnTemplate = null;

            var firstColumnTemplateSelector = new BundleLineSelector();

            // Each first-column template carries only the first visible field and the row's
            // selection button.
            var firstItemTemplate = LineItemFirstColumnTemplate();
            firstColumnTemplateSelector.OrderLineTemplate = XamlReader.Load(firstItemTemplate.ToString()) as DataTemplate;

            var firstBundleLineItemTemplate = LineItemFirstColumnTemplate();
            firstColumnTemplateSelector.BundleOrderLineTemplate =
                XamlReader.Load(firstBundleLineItemTemplate.ToString()) as DataTemplate;

            // The separator templates read _firstColumnWidth and _restColumnWidth set by
            // SetupHeader, so the header must be built first.
            var firstBundleSeparatorTemplate = BundleFirstColumnSeparatorTemplate();
            firstColumnTemplateSelector.BundleSeparatorTemplate =
                XamlReader.Load(firstBundleSeparatorTemplate.ToString()) as DataTemplate;

            _rl.LeftColumnTemplateSelector = firstColumnTemplateSelector;
        }

        /// <summary>
        /// ToHide is the single filter that SetupHeader, LineItemTemplate and
        /// LineItemFirstColumnTemplate apply to each page field, so changing it shifts header and
        /// row columns together.
        /// </summary>
        protected override bool ToHide(DescribeFieldConfig field)
        {
            // A field that the base hides stays hidden whatever the signing state.
            if (base.ToHide(field)) return true;
            // Print-blocked fields are hidden only when the order is shown for signing. Field
            // names are lower-cased before the lookup.
            if (_order.ForSign &&
                ((DescribeControl as DescribeRelatedListConfigByChildPage).DescribePage as DescribeOrderLinePage)
                .PrintBlockedFields.Contains(field.DefnField.Name.ToLower()))
                return true;

            return false;
        }

        /// <summary>
        /// Also called at the start of SetupHeader, where its result becomes CurrentSortColumn for
        /// the header arrows and the click handler.
        /// </summary>
        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            // When the order is shown for signing and the default sort field is print-blocked, the
            // first page field that is not blocked is used instead. Names are compared in lower
            // case, as in ToHide.
            var defaultParam = base.GetDefaultSortColumn();
            if (_order.ForSign && defaultParam != null)
            {
                var blockedFields = ((DescribeControl as DescribeRelatedListConfigByChildPage).DescribePage as
                    DescribeOrderLinePage).PrintBlockedFields;
                if (blockedFields.Contains(defaultParam.SortFieldName.ToLower()))
                {
                    // The first page field in page order whose name is not blocked is chosen. Only
                    // the blocked list is checked, so the replacement can still be a field that
                    // ToHide hides for other reasons.
                    var column = DescribeControl.PageFields.FirstOrDefault(x => 
                        !blockedFields.Contains(x.DefnField.Name.ToLower()));
                    // When every page field is blocked, no replacement exists and the blocked
                    // default goes on to the blanking below.
                    if (column != null)
                    {
                        // The replacement keeps the default's direction and header label and names
                        // order_line__v as the object. Its SortFieldName is set to empty in the
                        // initializer, so, like the default, it lights no header arrow.
                        return new RelatedlistSortCmdParam(column.DefnField.Name, "order_line__v", 
                            DescribeControl.Name, column.DefnField.RelationshipOutboundName)
                        {
                            SortFieldName = string.Empty,
                            Ascending = defaultParam.Ascending, ColumnHeaderlabel = defaultParam.ColumnHeaderlabel
                        };
                    }
                }
            }

            // SortFieldName is blanked before returning. SetupHeader marks a header arrow only
            // when SortFieldName equals that header's field name.
            if (defaultParam != null)
                defaultParam.SortFieldName = string.Empty;
            // A null default from the base is passed through unchanged.
            return defaultParam;
        }
        
        /// <summary>
        /// Builds the frozen cell for an order line: a Border of DefaultRowHeight with a right and
        /// bottom divider, holding a grid with a transparent selection button and the first visible
        /// field. The frozen header shows the same field, because both skip hidden fields and the
        /// split-mode delivery quantity in the same way.
        /// </summary>
        private XElement LineItemFirstColumnTemplate()
        {
            // Read as VMOrder and used only for the delivery-date check on delivery_quantity__v.
            var vmOrder = DataContext.BaseDataContext as VMOrder;
            XElement gridElement = null;
            XElement definElement = null;
            var item = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                new XElement(xmlns + "Border",
                    new XAttribute("Background", "{ThemeResource SystemControlBackgroundAltHighBrush}"),
                    new XAttribute("BorderBrush", "{ThemeResource DividerStrokeColorDefaultSolid}"),
                    new XAttribute("BorderThickness", "0 0 1 1"),
                    new XAttribute("Height", DefaultRowHeight),
                    gridElement = new XElement(xmlns + "Grid",
                        new XAttribute("VerticalAlignment", "Center"),
                        // Bindings
                        new XElement(xmlns + "Grid.Resources",
                            new XElement(local + "VMValueToViewConverter", new XAttribute(x + "Key", "ValueConverter")),
                            new XElement(vm + "VMRelatedList", new XAttribute(x + "Key", "linkCommand"))),
                        definElement = new XElement(xmlns + "Grid.ColumnDefinitions")
                    )
                )
            );

            // The button's Command binds RLItemSelectedCommand on the row item; its column span is
            // set at the end, once the column count is known.
            var buttonEl = new XElement(xmlns + "Button",
                new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                new XAttribute("Grid.Column", "0"), new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));

            //No select on Parent Order
            if (_order.Parameters.ContainsKey("ParentCallReport"))
            {
                // Only the attribute is removed, so the cell keeps its button and layout but the
                // button runs no command.
                buttonEl.Attribute("Command")?.Remove();
            }

            // The button is added before the field element, so the field's content is drawn above
            // it in the grid.
            gridElement.Add(buttonEl);

            // add columns
            int i = 0;
            // The frozen column holds only the first visible field: the loop always breaks after
            // adding one column, so i ends as 1, or 0 if every field is hidden or skipped.
            foreach (var field in DescribeControl.PageFields)
            {
                if (i > 3 && !_isFullListView)
                {
                    break;
                }

                // A hidden field does not end the loop; the next field is tried. In the full view
                // with new split mode on and delivery dates present, delivery_quantity__v is
                // passed over as well, as in SetupHeader, so the frozen cell and the frozen header
                // show the same field.
                if (!ToHide(field))
                {
                    // special cases for delivery quantity field.
                    if (!(field.GetFieldName() == "delivery_quantity__v" &&
                          MOrder.NewSplitModeEnabled() &&
                          _isFullListView && vmOrder.DeliveryDates.Count > 0))
                    {
                        // The cell's column takes the width GetColumnWidth returns for index 0;
                        // the header's frozen column is one unit wider.
                        var defnColElement = new XElement(xmlns + "ColumnDefinition",
                            new XAttribute("Width", GetColumnWidth(field, i)));
                        definElement.Add(defnColElement);
                        var el = CreateElement(field, i++);
                        gridElement.Add(el);
                        break;
                    }
                }
            }

            // ColumnSpan equals the number of columns added (0 or 1), so the selection button
            // covers the whole frozen cell.
            buttonEl.Add(new XAttribute("Grid.ColumnSpan", i));
            // The returned tree is only XML until buildRelatedListForView passes its text to
            // XamlReader.Load.
            return item;
        }

        /// <summary>
        /// Builds the scrolling part of an order-line row. Each element added raises i, and i
        /// becomes the Grid.Column of the next one, so the columns follow the order of PageFields.
        /// In the full view with new split mode on, Auto-width groups follow quantity__v, the
        /// free-goods field and the delivery discount fields.
        /// </summary>
        private XElement LineItemTemplate()
        {
            var vmOrder = DataContext.BaseDataContext as VMOrder;
            XElement gridElement = null;
            XElement definElement = null;
            var item = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                gridElement = new XElement(xmlns + "Grid",
                    new XAttribute("VerticalAlignment", "Center"),
                    new XAttribute("Height", DefaultRowHeight),
                    new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                    new XAttribute("BorderThickness", "0 0 1 1"),
                    // Bindings
                    new XElement(xmlns + "Grid.Resources",
                        new XElement(local + "VMValueToViewConverter", new XAttribute(x + "Key", "ValueConverter")),
                        new XElement(vm + "VMRelatedList", new XAttribute(x + "Key", "linkCommand"))),
                    definElement = new XElement(xmlns + "Grid.ColumnDefinitions")
                ));
            // i counts the columns already in this row. It starts at 0 because this grid is
            // separate from the frozen cell's grid.
            int i = 0;
            // add columns
            var hasFreeGoodsReasonFields = DescribeControl.PageFields.Any(x => x.DefnField.Name == "free_goods__v");
            // True until the first field that is neither hidden nor the skipped delivery quantity;
            // that field belongs to the frozen column.
            bool areFirstColumnsVisible = true;
            // The same field order and skip rules as SetupHeader must be followed, because the
            // row's Grid.Column indices have to line up with the header's column definitions.
            foreach (var field in DescribeControl.PageFields)
            {
                // In the short view the loop stops once four columns exist. With eight visible
                // fields, the frozen cell shows the first and this row shows the second to fifth.
                // The per-date groups are never added in the short view, so only field columns
                // count toward the cap.
                if (i > 3 && !_isFullListView)
                {
                    break;
                }

                // Hidden fields add no column and do not clear areFirstColumnsVisible.
                if (!ToHide(field))
                {
                    //Special cases for delivery quantity, Delivery discount rules and Information, Sample And Manual discount field
                    if (!(field.GetFieldName() == "delivery_quantity__v" &&
                          MOrder.NewSplitModeEnabled() &&
                          _isFullListView && vmOrder.DeliveryDates.Count > 0))
                    {
                        // The first visible field is skipped because the frozen column shows it.
                        // Delivery discount fields take this generic path only on orders with a
                        // parent order; otherwise only the special branch below can render them.
                        if (!areFirstColumnsVisible &&
                            (!MOrderLine.SpecialDiscountDeliveryFields.Contains(field.GetFieldName()) || 
                             !string.IsNullOrEmpty(vmOrder?.Order?.parent_order__v)))
                        {
                            // The index passed to GetColumnWidth is the column's position in this
                            // row, as in SetupHeader, where the count also restarts after the
                            // frozen column.
                            var defnColElement = new XElement(xmlns + "ColumnDefinition",
                                new XAttribute("Width", GetColumnWidth(field, i)));
                            definElement.Add(defnColElement);
                            var el = CreateElement(field, i++);
                            gridElement.Add(el);
                        }

                        // This is cleared after the first visible field, even when it was skipped,
                        // so every later field is eligible for the generic column.
                        areFirstColumnsVisible = false;

                        // The split, free-goods and delivery-discount columns are added only in
                        // the full list view with new split mode on, so the short view never gets
                        // the wide per-date groups.
                        if (MOrder.NewSplitModeEnabled() && _isFullListView)
                        {
                            // quantity__v keeps its own generic column above, and the split group
                            // takes an extra Auto column right after it. The same happens when
                            // quantity__v is the frozen field; the group then takes column 0 of
                            // this row.
                            if (field.GetFieldName() == "quantity__v")
                            {
                                var defnColumn = new XElement(xmlns + "ColumnDefinition",
                                    new XAttribute("Width", "Auto"));
                                definElement.Add(defnColumn);

                                // The split group shows only when the line has split quantities
                                // (Count drives CountToVisibility). Its inner widths of 220, 220
                                // and Auto match the header group built in SetupHeader.
                                var gridSplitQuatity = new XElement(xmlns + "Grid",
                                    new XAttribute("Grid.Column", i),
                                    new XAttribute("Background", "Transparent"),
                                    new XAttribute(x + "Name", "SplitField"),
                                    new XAttribute("Visibility",
                                        "{Binding CustomFields[nvod_SplitQuantity].Count, Converter={StaticResource CountToVisibility}}"),
                                        new XElement(xmlns + "Rectangle",
                                            new XAttribute(x + "Name", "SplitBackground"),
                                            new XAttribute(xmlns + "Fill", "{StaticResource SplitBackGround}")
                                    ));

                                // Three inner columns: delivery quantity and remaining at 220
                                // each, then the split values at Auto.
                                var gridValues = new XElement(xmlns + "Grid",
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XElement(xmlns + "Grid.RowDefinitions",
                                        new XElement(xmlns + "RowDefinition",
                                            new XAttribute("Height", DefaultRowHeight))),
                                    new XElement(xmlns + "Grid.ColumnDefinitions",
                                        new XElement(xmlns + "ColumnDefinition",
                                            new XAttribute("Width", "220")),
                                        new XElement(xmlns + "ColumnDefinition",
                                            new XAttribute("Width", "220")),
                                        new XElement(xmlns + "ColumnDefinition",
                                            new XAttribute("Width", "Auto"))));

                                // delivery_quantity__v, whose own column is skipped in split mode
                                // when the order has delivery dates, appears here as the group's
                                // first cell.
                                var textBlockQuantity = new XElement(xmlns + "TextBlock",
                                    new XAttribute("Text", "{Binding delivery_quantity__v}"),
                                    new XAttribute("Grid.Column", "0"),
                                    new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                    new XAttribute("MaxWidth", "220"),
                                    new XAttribute("HorizontalAlignment", "Right"),
                                    new XAttribute("Margin", "15, 0"),
                                    new XAttribute("VerticalAlignment", "Center"));

                                // Remaining is read from the line's custom fields, and its text
                                // colour comes from RemainingFieldColorConverter applied to the
                                // same value.
                                var textBlockRemaining = new XElement(xmlns + "TextBlock",
                                    new XAttribute("Text", "{Binding CustomFields[nvod_Remaining]}"),
                                    new XAttribute("Grid.Column", "1"),
                                    new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                    new XAttribute("MaxWidth", "220"),
                                    new XAttribute("HorizontalAlignment", "Right"),
                                    new XAttribute("Margin", "15, 0"),
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XAttribute("Foreground",
                                        "{Binding CustomFields[nvod_Remaining], Converter={StaticResource RemainingFieldColorConverter}}"));

                                // Each split value is drawn as a 220-wide cell in a horizontal
                                // stack, the same width as each per-date header cell from
                                // GetOrderHeaderDataTemplate. The binding has no path of its own,
                                // so each cell shows its item as it is.
                                var splits = new XElement(xmlns + "ItemsControl",
                                    new XAttribute("Grid.Column", "2"),
                                    new XAttribute("ItemsSource",
                                        "{Binding Path=CustomFields[nvod_SplitQuantity]}"),
                                    new XElement(xmlns + "ItemsControl.ItemTemplate",
                                        new XElement(xmlns + "DataTemplate",
                                            new XElement(xmlns + "Grid", new XAttribute("Width", "220"),
                                                new XElement(xmlns + "TextBlock",
                                                    new XAttribute("Text", "{Binding}"),
                                                    new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                    new XAttribute("HorizontalAlignment", "Right"),
                                                    new XAttribute("Margin", "15, 0"),
                                                    new XAttribute("VerticalAlignment", "Center")
                                                )))),
                                    new XElement(xmlns + "ItemsControl.ItemsPanel",
                                        new XElement(xmlns + "ItemsPanelTemplate",
                                            new XElement(xmlns + "StackPanel",
                                                new XAttribute("Orientation", "Horizontal"))))
                                );

                                gridValues.Add(textBlockQuantity);
                                gridValues.Add(textBlockRemaining);
                                gridValues.Add(splits);

                                // The values grid goes into the split grid after its background
                                // rectangle, so it is drawn over that rectangle.
                                gridSplitQuatity.Add(gridValues);
                                gridElement.Add(gridSplitQuatity);
                                // The group takes one column, so the next field's Grid.Column
                                // moves past it, matching the extra column SetupHeader adds after
                                // the quantity header.
                                i++;
                            }
                            else if ((!hasFreeGoodsReasonFields && field.GetFieldName() == "free_goods_rule__v") ||
                                     field.GetFieldName() == "free_goods__v")
                            {
                                // With free_goods__v on the page, this group follows only that
                                // field; without it, the group follows free_goods_rule__v instead.
                                // A page carrying both fields gets one group, after free_goods__v.
                                var defnColumn = new XElement(xmlns + "ColumnDefinition",
                                    new XAttribute("Width", "Auto"));
                                definElement.Add(defnColumn);

                                // There are two visibility gates: the outer grid needs manual
                                // free-goods splitting on the line, and the inner grid needs at
                                // least one split free-goods value.
                                var gridFreeGoods = new XElement(xmlns + "Grid",
                                    new XAttribute("Grid.Column", i),
                                    new XAttribute("Visibility",
                                    "{Binding CustomFields[nvod_CanManualSplitFree], Converter={StaticResource BooleanToVisibilityConverter}, Mode=OneWay}"));

                                var grid = new XElement(xmlns + "Grid",
                                    new XAttribute("Grid.Column", i),
                                    new XAttribute("Background", "Transparent"),
                                    new XAttribute("Visibility",
                                        "{Binding CustomFields[nvod_SplitFreeGoods].Count, Converter={StaticResource CountToVisibility}}"),
                                    new XElement(xmlns + "Rectangle",
                                        new XAttribute(xmlns + "Fill", "{StaticResource SplitBackGround}")));
                                // A single Auto column holds the horizontal list of split
                                // free-goods values.
                                var gridValues = new XElement(xmlns + "Grid",
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XElement(xmlns + "Grid.RowDefinitions",
                                        new XElement(xmlns + "RowDefinition",
                                            new XAttribute("Height", DefaultRowHeight))),
                                    new XElement(xmlns + "Grid.ColumnDefinitions",
                                        new XElement(xmlns + "ColumnDefinition",
                                            new XAttribute("Width", "Auto"))));

                                // Free-goods splits are drawn 220 wide each, like the split
                                // quantities, and each cell binds its item as it is.
                                var splits = new XElement(xmlns + "ItemsControl",
                                    new XAttribute("Grid.Column", "0"),
                                    new XAttribute("ItemsSource", "{Binding Path=CustomFields[nvod_SplitFreeGoods]}"),
                                    new XElement(xmlns + "ItemsControl.ItemTemplate",
                                        new XElement(xmlns + "DataTemplate",
                                            new XElement(xmlns + "Grid", new XAttribute("Width", "220"),
                                                new XElement(xmlns + "TextBlock",
                                                    new XAttribute("Text", "{Binding}"),
                                                    new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                    new XAttribute("HorizontalAlignment", "Right"),
                                                    new XAttribute("Margin", "15, 0"),
                                                    new XAttribute("VerticalAlignment", "Center")
                                                )))),
                                    new XElement(xmlns + "ItemsControl.ItemsPanel",
                                        new XElement(xmlns + "ItemsPanelTemplate",
                                            new XElement(xmlns + "StackPanel",
                                                new XAttribute("Orientation", "Horizontal"))))
                                );
                                gridValues.Add(splits);
                                grid.Add(gridValues);
                                // The nesting is gridFreeGoods, then the count-gated grid, then
                                // the values, so either visibility gate can hide the whole group.
                                gridFreeGoods.Add(grid);
                                gridElement.Add(gridFreeGoods);
                                // Raised for the extra Auto column, which keeps later fields
                                // aligned with the free-goods group column in SetupHeader.
                                i++;
                            }
                            else if (MOrderLine.SpecialDiscountDeliveryFields.Contains(field.GetFieldName()))
                            {
                                // With delivery discount rules off this branch adds nothing and i
                                // is unchanged. A field that also missed the generic path, because
                                // the order has no parent order, then gets no column in the row.
                                if (MOrder.AreDeliveryDiscountRulesEnabled())
                                {
                                    // The converter parameter joins object, field and currency,
                                    // e.g. "order_line__v.delivery_net_price__v.EUR" for
                                    // delivery_net_price__v on an order in EUR. The main value and
                                    // each per-date value are formatted with it.
                                    var value = $"Converter = {{StaticResource ValueToViewOnRelatedListEdit}}, ConverterParameter =order_line__v.{field.GetFieldName()}.{DataContext?.BaseDataContext?.Model?.CurrencyIsoCode}";

                                    // One Auto column holds both the line's own value and its
                                    // per-date values.
                                    var defnColumn = new XElement(xmlns + "ColumnDefinition",
                                        new XAttribute("Width", "Auto"));
                                    definElement.Add(defnColumn);

                                    // The group is gated on the nvod_SplitQuantity count, as the
                                    // split-quantity group is, not on the delivery discount info
                                    // list.
                                    var gridSplitQuatity = new XElement(xmlns + "Grid",
                                        new XAttribute("Grid.Column", i),
                                        new XAttribute("Background", "Transparent"),
                                        new XAttribute(x + "Name", "SplitField"),
                                        new XAttribute("Visibility",
                                            "{Binding CustomFields[nvod_SplitQuantity].Count, Converter={StaticResource CountToVisibility}}"),
                                            new XElement(xmlns + "Rectangle",
                                                new XAttribute(x + "Name", "SplitBackground"),
                                                new XAttribute(xmlns + "Fill", "{StaticResource SplitBackGround}")
                                        ));

                                    // Inner columns: 220 for the line's own value, then Auto for
                                    // the per-date values.
                                    var gridValues = new XElement(xmlns + "Grid",
                                        new XAttribute("VerticalAlignment", "Center"),
                                        new XElement(xmlns + "Grid.RowDefinitions",
                                            new XElement(xmlns + "RowDefinition",
                                                new XAttribute("Height", DefaultRowHeight))),
                                        new XElement(xmlns + "Grid.ColumnDefinitions",
                                            new XElement(xmlns + "ColumnDefinition",
                                                new XAttribute("Width", "220")),
                                            new XElement(xmlns + "ColumnDefinition",
                                                new XAttribute("Width", "Auto"))));

                                    // The line's own value binds the field by name and goes
                                    // through the same converter and parameter as the per-date
                                    // values.
                                    var textBlockElement = new XElement(xmlns + "TextBlock",
                                            new XAttribute("Text", $"{{Binding Path={field.GetFieldName()}, {value}}}"),
                                            new XAttribute("Grid.Column", "0"),
                                            new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                            new XAttribute("MaxWidth", "220"),
                                            new XAttribute("HorizontalAlignment", "Right"),
                                            new XAttribute("Margin", "15, 0"),
                                            new XAttribute("VerticalAlignment", "Center"));

                                    // splits stays null unless the switch below finds a path for
                                    // the field name.
                                    XElement splits = null;
                                    string path = string.Empty;

                                    // Each delivery discount field is mapped to the property read
                                    // from every item of nvod_DeliveryDiscountInfo. A field with
                                    // no entry leaves path empty, so only the line value is shown
                                    // and no per-date values follow.
                                    switch (field.DefnField.Name)
                                    {
                                        case "delivery_discounted_quantity__v":
                                            path = "DeliveryQuantity";
                                            break;
                                        case "delivery_line_discount_rule__v":
                                            path = "ProductDiscountRule";
                                            break;
                                        case "delivery_brand_discount_rule__v":
                                            path = "BrandDiscountRule";
                                            break;
                                        case "delivery_group_discount_rule__v":
                                            path = "GroupDiscountRule";
                                            break;
                                        case "delivery_line_discount__v":
                                            path = "ProductDiscountUI";
                                            break;
                                        case "delivery_brand_discount__v":
                                            path = "BrandDiscountUI";
                                            break;
                                        case "delivery_group_discount__v":
                                            path = "GroupDiscountUI";
                                            break;
                                        case "total_delivery_discount__v":
                                            path = "TotalDiscount";
                                            break;
                                        case "delivery_net_price__v":
                                            path = "NetPrice";
                                            break;
                                        case "delivery_list_amount__v":
                                            path = "ListAmount";
                                            break;
                                        case "delivery_net_amount__v":
                                            path = "NetAmount";
                                            break;
                                        case "delivery_discount_value__v":
                                            path = "DiscountAmount";
                                            break;
                                        case "delivery_pricing_rules__v":
                                            path = "AppliedRules";
                                            break;
                                    }

                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        // One 220-wide cell for each entry of
                                        // nvod_DeliveryDiscountInfo, laid out horizontally. For
                                        // delivery_net_price__v each cell binds NetPrice on its
                                        // entry, converted with the parameter built above.
                                        splits = new XElement(xmlns + "ItemsControl",
                                            new XAttribute("Grid.Column", "1"),
                                            new XAttribute("ItemsSource",
                                                "{Binding Path=CustomFields[nvod_DeliveryDiscountInfo]}"),
                                            new XElement(xmlns + "ItemsControl.ItemTemplate",
                                                new XElement(xmlns + "DataTemplate",
                                                    new XElement(xmlns + "Grid", new XAttribute("Width", "220"),
                                                        new XElement(xmlns + "TextBlock",
                                                            new XAttribute("Text", $"{{Binding Path={path},{value}}}"),
                                                            new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                            new XAttribute("HorizontalAlignment", "Right"),
                                                            new XAttribute("Margin", "15, 0"),
                                                            new XAttribute("VerticalAlignment", "Center")
                                                        )))),
                                            new XElement(xmlns + "ItemsControl.ItemsPanel",
                                                new XElement(xmlns + "ItemsPanelTemplate",
                                                    new XElement(xmlns + "StackPanel",
                                                        new XAttribute("Orientation", "Horizontal")))));
                                    }

                                    gridValues.Add(textBlockElement);
                                    // splits is null when the field has no mapped path, and adding
                                    // it then would insert nothing useful, so it is checked first.
                                    if (splits != null)
                                        gridValues.Add(splits);
                                    gridSplitQuatity.Add(gridValues);
                                    gridElement.Add(gridSplitQuatity);
                                    // Raised once for the whole group, whether or not per-date
                                    // values were added.
                                    i++;
                                }
                            }
                        }
                    }
                }
            }
            // As with the frozen cell, nothing is parsed here; buildRelatedListForView loads the
            // tree.
            return item;
        }

        /// <summary>
        /// Builds the frozen cell for a bundle separator: the item's Title in semibold on a
        /// tertiary fill. The inner grid is _firstColumnWidth wide and the Border's one-unit right
        /// border lies outside it, so a frozen width of 200 gives a 201 cell, the frozen header
        /// column's width. Its row is a fixed 38 units rather than DefaultRowHeight.
        /// </summary>
        private XElement BundleFirstColumnSeparatorTemplate()
        {
            var item = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                new XAttribute(XNamespace.Xmlns + "ord", this.OrderManagementNamespace),
                new XElement(xmlns + "Border",
                    new XAttribute("Background", "{StaticResource SubtleFillColorTertiaryBrushSolid}"),
                    new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                    new XAttribute("BorderThickness", "0 0 1 1"),
                new XElement(xmlns + "Grid",
                    new XAttribute("Width", (int)_firstColumnWidth),
                    new XElement(xmlns + "Grid.RowDefinitions",
                        new XElement(xmlns + "RowDefinition", new XAttribute("Height", "38"))),
                    new XElement(xmlns + "TextBlock",
                        new XAttribute("Foreground", "{StaticResource Black}"),
                        new XAttribute("FontFamily", "Segoe UI"),
                        new XAttribute("FontWeight", "SemiBold"),
                        new XAttribute("FontSize", "{StaticResource Sunrise14}"),
                        new XAttribute("Margin", "10"),
                        new XAttribute("Text", "{Binding Title}"),
                        new XAttribute("VerticalAlignment", "Center"),
                        new XAttribute("HorizontalAlignment", "Left")))
                )
            );
            return item;
        }

        /// <summary>
        /// Builds the scrolling part of a bundle separator: an empty band 38 tall and
        /// _restColumnWidth wide, with only a bottom divider, spanning the summed field column
        /// widths.
        /// </summary>
        private XElement BundleSeparatorTemplate()
        {
            XElement gridElement = null;

            var item = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                new XAttribute(XNamespace.Xmlns + "ord", this.OrderManagementNamespace),
                new XElement(xmlns + "Border",
                    new XAttribute("Background", "{StaticResource SubtleFillColorTertiaryBrushSolid}"),
                    new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                    new XAttribute("BorderThickness", "0 0 0 1"),
                    gridElement = new XElement(xmlns + "Grid",
                        new XAttribute("Width", (int)_restColumnWidth),
                        new XAttribute("Height", "38"))
                )
            );
            return item;
        }

        /// <summary>
        /// Builds the two header parts: a frozen grid for the first visible field and a scrolling
        /// grid for the rest, using the same hide, skip and cap rules as the row templates so that
        /// column indices line up. It also fills _firstColumnWidth, _restColumnWidth, _buttons and
        /// CurrentSortColumn, which the separator templates and the click handler read afterwards.
        /// The group headers bind to the order view model's DeliveryDates.
        /// </summary>
        public override void SetupHeader()
        {
            // Two separate borders: one becomes the list's top content, the other its top-left
            // content above the frozen column.
            var headerBorder = getHeaderBorder();
            var freezedColumnHeaderBorder = getHeaderBorder();
            var gridRows = new Grid();
            gridRows.RowDefinitions.Clear();
            gridRows.Name = "HeaderSection";

            // Every header cell goes into this one Auto row.
            var rowDefAll = new RowDefinition();
            rowDefAll.Height = GridLength.Auto;
            gridRows.RowDefinitions.Add(rowDefAll);
            // freezedGrid gets at most one column, for the first visible field.
            var freezedGrid = new Grid();

            //Columns Headers
            int i = 0;
            // Emptied so the click handler only updates the headers from this build.
            _buttons.Clear();
            // Same rule as in LineItemTemplate: with free_goods__v on the page, the free-goods
            // group follows that field instead of free_goods_rule__v.
            var hasFreeGoodsReasonFields = DescribeControl.PageFields.Any(x => x.DefnField.Name == "free_goods__v");
            // vmOrder is read for its delivery dates and parent order; the group bindings use
            // DataContext.BaseDataContext directly.
            var vmOrder = DataContext.BaseDataContext as VMOrder;

            // The default sort is fetched before the loop so each header can show the sort arrow
            // for the current column.
            CurrentSortColumn = GetDefaultSortColumn();
            // True until the first field that passes the hide and skip checks.
            bool isFirstColumn = true;
            // Reset on every rebuild. BundleSeparatorTemplate reads this sum as the separator
            // width, so SetupHeader must run before buildRelatedListForView.
            _restColumnWidth = 0;
            foreach (var field in DescribeControl.PageFields)
            {
                // The cap counts rendered columns (i), not fields. Because i restarts at 0 after
                // the frozen column, the short view shows the frozen column plus up to four more
                // columns, plus any extra group columns added in the same pass.
                if (i > 3 && !_isFullListView)
                {
                    break;
                }

                // A hidden field adds no header and leaves i unchanged, as in the templates.
                if (ToHide(field))
                {
                    continue;
                }

                if (field.GetFieldName() == "delivery_quantity__v" &&
                        MOrder.NewSplitModeEnabled() &&
                        _isFullListView && vmOrder.DeliveryDates.Count > 0)
                {
                    // The skipped delivery quantity still gets a header label inside the
                    // split-quantity group further down.
                    continue;
                }

                var colDefinition = new ColumnDefinition();
                // GetColumnWidth gets 0 for the frozen field and the running scrolling index after
                // it, the same values the first-column and row templates pass when the same fields
                // render.
                colDefinition.Width = new GridLength(GetColumnWidth(field, i));

                // The frozen column gets 1 extra unit of width, matching the 1-unit right border
                // on its cells. _firstColumnWidth keeps the width without that unit for the
                // first-column separator template.
                if (isFirstColumn)
                {
                    _firstColumnWidth = colDefinition.Width.Value;
                    colDefinition.Width = new GridLength(colDefinition.Width.Value + 1);
                    freezedGrid.ColumnDefinitions.Add(colDefinition);
                }
                else
                {
                    gridRows.ColumnDefinitions.Add(colDefinition);
                    _restColumnWidth += colDefinition.Width.Value;
                }

                // One header control per rendered field; its HeaderClick goes to
                // columnHeader_Click.
                var button = new TortenexSunriseHeader
                {
                    Wrap = false,
                    Header = field.GetColumnHeaderLabel(),
                    HeaderClick = columnHeader_Click
                };

                // Every header is kept, the frozen one included, so a click can clear the arrows
                // on all the others.
                _buttons.Add(button);

                // An arrow is shown only when the sort field matches. When a header label is
                // stored, it must also match, which tells apart columns that share a field name.
                if (CurrentSortColumn?.SortFieldName == field.DefnField.Name)
                {
                    // Example: a stored label of Price matches only the header labelled Price,
                    // even when another column uses the same field.
                    if (string.IsNullOrEmpty(CurrentSortColumn.ColumnHeaderlabel) || CurrentSortColumn.ColumnHeaderlabel == field.GetColumnHeaderLabel())
                    {
                        if (CurrentSortColumn.Ascending)
                        {
                            button.ShowSortUp = true;
                            button.ShowSortDown = false;
                        }
                        else
                        {
                            button.ShowSortUp = false;
                            button.ShowSortDown = true;
                        }
                    }
                }

                var defn = field.DefnField;

                // Do not make hyperlink even if there is a relatedlist description
                button.HeaderName = field.DefnField.Name;
                // Headers of number fields are right-aligned and all others are left-aligned.
                button.HeaderHorizontalContentAlignment = defn.IsNumberFieldType
                    ? HorizontalAlignment.Right
                    : HorizontalAlignment.Left;
                // A reference field with a relationship outbound name passes that name as the
                // fourth argument, and other fields use the three-argument form. Neither form sets
                // a header label.
                if (!string.IsNullOrEmpty(defn.ReferenceTo) && defn.RelationshipOutboundName != null)
                {
                    button.HeaderCommandParameter = new RelatedlistSortCmdParam(defn.Name, DescribeControl.ObjectName,
                        DescribeControl.Name, defn.RelationshipOutboundName);
                }
                else
                {
                    button.HeaderCommandParameter = new RelatedlistSortCmdParam(defn.Name, DescribeControl.ObjectName,
                        DescribeControl.Name);
                }

                // The frozen header goes into the frozen grid at column 0, because i is still 0
                // for the first rendered field.
                if (isFirstColumn)
                {
                    freezedGrid.Children.Add(button);
                    Grid.SetRow(button, 0);
                    Grid.SetColumn(button, i);
                    isFirstColumn = false;
                    // i restarts at 0 because the remaining headers go into a separate grid whose
                    // column indices start at 0.
                    i = 0;
                }
                //Special Columns
                else if (MOrderLine.SpecialDiscountDeliveryFields.Contains(field.GetFieldName()))
                {
                    // Delivery discount headers sit in a fixed 220-wide grid while the column
                    // itself is Auto. On orders without a parent order, the header hides when
                    // there are no delivery dates.
                    var columnGrid = new Grid();
                    // The header cell is fixed at 220 and has its own right and bottom divider.
                    columnGrid.BorderThickness = new Thickness(0, 0, 1, 1);
                    columnGrid.BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush;
                    columnGrid.Width = 220;
                    // colDefinition is already in the scrolling grid, so setting Auto here resizes
                    // that column to fit the 220 cell; _restColumnWidth has already counted the
                    // fixed width.
                    colDefinition.Width = GridLength.Auto;
                    //Remove Width fixed
                    gridRows.Children.Add(columnGrid);
                    Grid.SetRow(columnGrid, 0);
                    Grid.SetColumn(columnGrid, i);
                    
                    // Without a parent order the cell hides when there are no delivery dates. The
                    // binding has no source, so it resolves through the DataContext the cell
                    // inherits, hence the BaseDataContext prefix; the groups below set DataContext
                    // to BaseDataContext and bind DeliveryDates.Count directly. With a parent
                    // order the cell always shows.
                    if (string.IsNullOrEmpty(vmOrder?.Order?.parent_order__v))
                    {
                        var visibilityBinding = new Binding();
                        visibilityBinding.Path = new PropertyPath("BaseDataContext.DeliveryDates.Count");
                        visibilityBinding.Converter = new CountToVisibility();
                        columnGrid.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                    }

                    columnGrid.Children.Add(button);
                    i = i + 1;
                }
                else
                {
                    gridRows.Children.Add(button);
                    Grid.SetRow(button, 0);
                    Grid.SetColumn(button, i);
                    i = i + 1;
                }

                //Special Columns
                if (field.GetFieldName() == "quantity__v" &&
                        MOrder.NewSplitModeEnabled() &&
                        _isFullListView)
                {
                    // This check is separate from the branches above, so quantity__v keeps its own
                    // header and also gets this group. That holds when it is the frozen field too,
                    // and the group then takes column 0 of the scrolling grid.
                    var defnColumn = new ColumnDefinition
                    {
                        //Remove Width fixed
                        Width = GridLength.Auto
                    };

                    // This extra Auto column holds the split group right after the quantity
                    // header, mirroring the column LineItemTemplate adds after quantity__v.
                    gridRows.ColumnDefinitions.Add(defnColumn);

                    // The group's background border is shown only while the order has delivery
                    // dates.
                    var groupSplitBackground = new Border();
                    groupSplitBackground.Background =
                        Application.Current.Resources["SystemControlBackgroundAltHighBrush"] as SolidColorBrush;
                    // The group binds against the order view model directly, so
                    // DeliveryDates.Count hides the group when the order has no delivery dates.
                    groupSplitBackground.DataContext = DataContext.BaseDataContext;


                    var binding = new Binding();
                    binding.Path = new PropertyPath("DeliveryDates.Count");
                    binding.Converter = new CountToVisibility();

                    groupSplitBackground.SetBinding(UIElement.VisibilityProperty, binding);

                    // Inner columns of 220, 220 and Auto hold the delivery quantity label, the
                    // remaining label and the per-date headers, in the same order as the row's
                    // split group.
                    var gridSplitValues = new Grid();

                    gridSplitValues.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(220)
                    });

                    gridSplitValues.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(220)
                    });

                    gridSplitValues.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    });

                    groupSplitBackground.Child = gridSplitValues;

                    var deliveryQuantityHeaderGrid = new Grid();
                    deliveryQuantityHeaderGrid.BorderThickness = new Thickness(0, 0, 1, 1);
                    deliveryQuantityHeaderGrid.BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush;

                    var deliveryQuantityTitle = new TextBlock
                    {
                        Style = Application.Current.Resources["SunriseTableColumnHeaderTextNoWrapStyle"] as Style,
                    };

                    // The delivery quantity label comes from metadata because its own column is
                    // skipped in split mode.
                    var deliveryField = this._metadataProvider.GetFieldDefn("order_line__v", "delivery_quantity__v", true);
                    deliveryQuantityTitle.Text = deliveryField.Label;
                    deliveryQuantityTitle.Padding = new Thickness(15, 0, 15, 0);
                    deliveryQuantityTitle.HorizontalAlignment = HorizontalAlignment.Right;
                    deliveryQuantityTitle.VerticalAlignment = VerticalAlignment.Center;
                    deliveryQuantityTitle.MaxWidth = 220;
                    deliveryQuantityHeaderGrid.Children.Add(deliveryQuantityTitle);
                    Grid.SetColumn(deliveryQuantityHeaderGrid, 0);
                    gridSplitValues.Children.Add(deliveryQuantityHeaderGrid);

                    var remainingHeaderGrid = new Grid();
                    remainingHeaderGrid.BorderThickness = new Thickness(0, 0, 1, 1);
                    remainingHeaderGrid.BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush;

                    var remainingTextBlock = new TextBlock
                    {
                        Style = Application.Current.Resources["SunriseTableColumnHeaderTextNoWrapStyle"] as Style,
                    };
                    remainingTextBlock.Padding = new Thickness(15, 0, 15, 0);
                    // The remaining label comes from the message catalog, with Remaining as the
                    // default text.
                    remainingTextBlock.Text = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_COMMON_REMAINING,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Remaining");
                    remainingTextBlock.MaxWidth = 220;
                    remainingTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
                    remainingTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    remainingHeaderGrid.Children.Add(remainingTextBlock);
                    Grid.SetColumn(remainingHeaderGrid, 1);
                    gridSplitValues.Children.Add(remainingHeaderGrid);

                    // The per-date header list binds DeliveryDates on the DataContext inherited
                    // from the group border, which is the order view model. Each date gets the
                    // default template with DateText, SecondaryText and the add-line button.
                    var valuesGrid = new ItemsControl();
                    var binding2 = new Binding();
                    binding2.Path = new PropertyPath("DeliveryDates");
                    valuesGrid.SetBinding(ItemsControl.ItemsSourceProperty, binding2);
                    valuesGrid.ItemTemplate = GetOrderHeaderDataTemplate();
                    // The horizontal items panel is loaded from XAML text, like the templates, and
                    // each load gives a new panel template.
                    var panelTemplate = new XElement(xmlns + "ItemsPanelTemplate",
                                    new XElement(xmlns + "StackPanel",
                                        new XAttribute("Orientation", "Horizontal"
                                        ))).ToString();
                    ItemsPanelTemplate spTemplate = XamlReader.Load(panelTemplate) as ItemsPanelTemplate;
                    valuesGrid.ItemsPanel = spTemplate;
                    Grid.SetColumn(valuesGrid, 2);
                    gridSplitValues.Children.Add(valuesGrid);

                    // The group sits in the Auto column added for it, at the current i.
                    Grid.SetColumn(groupSplitBackground, i);
                    gridRows.Children.Add(groupSplitBackground);
                    // Raised for the extra column, as the row template does after its split group.
                    i = i + 1;
                }
                //Special Columns
                else if ((!hasFreeGoodsReasonFields && field.GetFieldName() == "free_goods_rule__v") ||
                        field.GetFieldName() == "free_goods__v")
                {
                    // An extra Auto column after the field's own header holds the free-goods
                    // group.
                    var defnColumn = new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    };
                    gridRows.ColumnDefinitions.Add(defnColumn);

                    // The free-goods header group shows only when manual free-goods splitting is
                    // enabled on the order and the order has delivery dates.
                    var groupFreeGoodsBackground = new Grid();
                    // Both visibility bindings below resolve against the order view model:
                    // IsSplitManualFreeGoodsEnabled on this grid, and DeliveryDates.Count on the
                    // border it contains, which inherits this DataContext.
                    groupFreeGoodsBackground.DataContext = DataContext.BaseDataContext;

                    var bindingGFree = new Binding();
                    bindingGFree.Path = new PropertyPath("IsSplitManualFreeGoodsEnabled");
                    bindingGFree.Converter = new BooleanToVisibilityConverter();

                    groupFreeGoodsBackground.SetBinding(UIElement.VisibilityProperty, bindingGFree);

                    var border = new Border();
                    border.Background = Application.Current.Resources["SystemControlBackgroundAltHighBrush"] as SolidColorBrush;

                    var bindingBorder = new Binding();
                    bindingBorder.Path = new PropertyPath("DeliveryDates.Count");
                    bindingBorder.Converter = new CountToVisibility();

                    border.SetBinding(UIElement.VisibilityProperty, bindingBorder);

                    var gridValues = new Grid();
                    gridValues.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    });

                    border.Child = gridValues;

                    // One header cell for each delivery date, using the default template with the
                    // add-line button.
                    var freeGoodsGrid = new ItemsControl();

                    var binding2 = new Binding();
                    binding2.Path = new PropertyPath("DeliveryDates");
                    freeGoodsGrid.SetBinding(ItemsControl.ItemsSourceProperty, binding2);
                    freeGoodsGrid.ItemTemplate = GetOrderHeaderDataTemplate();
                    var panelTemplate = new XElement(xmlns + "ItemsPanelTemplate",
                                    new XElement(xmlns + "StackPanel",
                                        new XAttribute("Orientation", "Horizontal"
                                        ))).ToString();
                    ItemsPanelTemplate spTemplate = XamlReader.Load(panelTemplate) as ItemsPanelTemplate;
                    freeGoodsGrid.ItemsPanel = spTemplate;
                    Grid.SetColumn(freeGoodsGrid, 0);
                    gridValues.Children.Add(freeGoodsGrid);

                    groupFreeGoodsBackground.Children.Add(border);
                    Grid.SetColumn(groupFreeGoodsBackground, i);
                    gridRows.Children.Add(groupFreeGoodsBackground);
                    i = i + 1;
                }
                //Special Columns
                else if (MOrderLine.DiscountDeliveryFieldsWithChildNodes.Contains(field.GetFieldName()) 
                    && MOrder.AreDeliveryDiscountRulesEnabled())
                {
                    // Runs for delivery discount fields listed in
                    // DiscountDeliveryFieldsWithChildNodes when delivery discount rules are on. It
                    // adds an Auto column after the field's own header, holding one header cell
                    // per delivery date.
                    var defnColumn = new ColumnDefinition
                    {
                        //Remove Width fixed
                        Width = GridLength.Auto
                    };
                    gridRows.ColumnDefinitions.Add(defnColumn);

                    // Shown only while the order has delivery dates, through a DataContext set to
                    // the order view model.
                    var groupSplitBackground = new Border();
                    groupSplitBackground.Background =
                        Application.Current.Resources["SystemControlBackgroundAltHighBrush"] as SolidColorBrush;
                    groupSplitBackground.DataContext = DataContext.BaseDataContext;


                    var binding = new Binding();
                    binding.Path = new PropertyPath("DeliveryDates.Count");
                    binding.Converter = new CountToVisibility();

                    groupSplitBackground.SetBinding(UIElement.VisibilityProperty, binding);

                    // Inner columns of 220 and Auto; only the first is filled, by the per-date
                    // header list.
                    var gridSplitValues = new Grid();

                    gridSplitValues.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(220)
                    });

                    gridSplitValues.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    });

                    groupSplitBackground.Child = gridSplitValues;

                    //DELIVERY DISCOUNT
                    string label = "LabelText";
                    // The field name picks which property of each delivery date supplies the
                    // second header line, and a field not listed keeps LabelText. For
                    // delivery_net_price__v each cell shows DateString over NetPriceLabel.
                    switch (field.DefnField.Name)
                    {
                        case "delivery_discounted_quantity__v":
                            label = "DeliveryQuantityLabel";
                            break;
                        case "delivery_line_discount__v":
                            label = "ProductDiscountLabel";
                            break;
                        case "delivery_line_discount_rule__v":
                            label = "ProductDiscountRuleLabel";
                            break;
                        case "delivery_brand_discount__v":
                            label = "BrandDiscountLabel";
                            break;
                        case "delivery_brand_discount_rule__v":
                            label = "BrandDiscountRuleLabel";
                            break;
                        case "delivery_group_discount__v":
                            label = "GroupDiscountLabel";
                            break;
                        case "delivery_group_discount_rule__v":
                            label = "GroupDiscountRuleLabel";
                            break;
                        case "total_delivery_discount__v":
                            label = "TotalDiscountLabel";
                            break;
                        case "delivery_net_price__v":
                            label = "NetPriceLabel";
                            break;
                        case "delivery_list_amount__v":
                            label = "ListAmountLabel";
                            break;
                        case "delivery_net_amount__v":
                            label = "NetAmountLabel";
                            break;
                        case "delivery_discount_value__v":
                            label = "DiscountValueLabel";
                            break;
                        case "delivery_pricing_rules__v":
                            label = "DeliveryPricingRulesLabel";
                            break;
                    }
                    var valuesGrid = new ItemsControl();

                    var binding2 = new Binding();
                    binding2.Path = new PropertyPath("DeliveryDates");
                    valuesGrid.SetBinding(ItemsControl.ItemsSourceProperty, binding2);
                    // The discount header cells show DateString and the chosen label property and
                    // leave out the add-line button.
                    valuesGrid.ItemTemplate = GetOrderHeaderDataTemplate("DateString", label, false);
                    var panelTemplate = new XElement(xmlns + "ItemsPanelTemplate",
                                    new XElement(xmlns + "StackPanel",
                                        new XAttribute("Orientation", "Horizontal"
                                        ))).ToString();
                    ItemsPanelTemplate spTemplate = XamlReader.Load(panelTemplate) as ItemsPanelTemplate;
                    valuesGrid.ItemsPanel = spTemplate;
                    Grid.SetColumn(valuesGrid, 0);
                    gridSplitValues.Children.Add(valuesGrid);

                    Grid.SetColumn(groupSplitBackground, i);
                    gridRows.Children.Add(groupSplitBackground);
                    i = i + 1;
                    //END DELIVERY DISCOUNT
                }
            }
            

            headerBorder.Child = gridRows;
            freezedColumnHeaderBorder.Child = freezedGrid;
            // The header grid and the frozen header grid share one height group, so the frozen
            // column header matches the taller wrapped or grouped header.
            HeightSynchronizeHelper.SetGroup(gridRows, HeaderGroupName);
            HeightSynchronizeHelper.SetGroup(freezedGrid, HeaderGroupName);

            // TopContent and TopLeftContent are replaced on every call, so a rebuilt header
            // discards the previous header controls.
            _rl.TopContent = headerBorder;
            _rl.TopLeftContent = freezedColumnHeaderBorder;
        }

        /// <summary>
        /// The defaults bind DateText and SecondaryText and add the add-line button. Delivery
        /// discount headers pass DateString, a label property and false.
        /// </summary>
        private DataTemplate GetOrderHeaderDataTemplate(string labelFieldName = "DateText", string secondaryLabelName = "SecondaryText", bool showMoreLineButton = true)
        {
            // Builds one per-date header cell, 220 wide to match the per-date value cells in the
            // row templates. The * column holds two right-aligned text lines and the Auto column
            // holds the optional add-line button.
            XElement orderHeaders = new XElement(xmlns + "Grid",
                                new XAttribute("Width", "220"),
                                new XAttribute("BorderThickness", "0,0,1,1"),
                                new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                new XElement(xmlns + "Grid.ColumnDefinitions",
                    new XElement(xmlns + "ColumnDefinition",
                        new XAttribute("Width", "*")),
                    new XElement(xmlns + "ColumnDefinition",
                        new XAttribute("Width", "Auto"))));

            // The two label rows size to their text, and the pair is right-aligned and centred
            // vertically.
            XElement gridHeaderLabels = new XElement(xmlns + "Grid",
                                    new XAttribute("HorizontalAlignment", "Right"),
                                    new XAttribute("VerticalAlignment", "Center"),
                    new XElement(xmlns + "Grid.RowDefinitions",
                        new XElement(xmlns + "RowDefinition",
                            new XAttribute("Height", "Auto")),
                        new XElement(xmlns + "RowDefinition",
                            new XAttribute("Height", "Auto"))));

            // labelFieldName is inserted into the binding path as text, so it has to name a
            // property of the delivery date item.
            var labelHeaderTextblock = new XElement(xmlns + "TextBlock",
                        new XAttribute("Text", "{Binding Path=" + labelFieldName + "}"),
                        new XAttribute("Grid.Row", "0"),
                        new XAttribute("Style", "{StaticResource SunriseTableColumnHeaderTextNoWrapStyle}"),
                        new XAttribute("HorizontalAlignment", "Right"),
                        new XAttribute("TextAlignment", "Right"),
                        new XAttribute("VerticalAlignment", "Top"));

            // The second line uses the secondary header style.
            var segundaryLabelHeaderTextblock = new XElement(xmlns + "TextBlock",
                        new XAttribute("Text", "{Binding Path=" + secondaryLabelName + "}"),
                        new XAttribute("Grid.Row", "1"),
                        new XAttribute("Style", "{StaticResource SunriseTableColumnHeaderSecondTextNoWrapStyle}"),
                        new XAttribute("HorizontalAlignment", "Right"),
                        new XAttribute("TextAlignment", "Right"),
                        new XAttribute("VerticalAlignment", "Top"));

            gridHeaderLabels.Add(labelHeaderTextblock);
            gridHeaderLabels.Add(segundaryLabelHeaderTextblock);
            orderHeaders.Add(gridHeaderLabels);

            if(showMoreLineButton)
            {
                // The button's visibility, content and accessible name bind ShowAddLineButton and
                // AddLineButtonLabel on the date item. Its flyout shows an info icon next to the
                // same labelFieldName text as the first header line.
                XElement button = new XElement(xmlns + "Button",
                                    new XAttribute("Style", "{StaticResource BorderlessButtonStyle}"),
                                    new XAttribute("Grid.Column", "1"),
                                    new XAttribute("Margin", "0 0 0 4"),
                                    new XAttribute("FontSize", "{StaticResource Sunrise12}"),
                                    new XAttribute("Visibility", "{Binding ShowAddLineButton}"),
                                    new XAttribute("Content", "{Binding AddLineButtonLabel}"),
                                    new XAttribute("AutomationProperties.Name", "{Binding AddLineButtonLabel}"),
                                    new XAttribute("AutomationProperties.ItemType", "TortenexTextButton"),
                                    new XAttribute("HorizontalAlignment", "Left"),
                                    new XAttribute("VerticalAlignment", "Bottom"),
                                    new XElement(xmlns + "Button.Flyout",
                                        new XElement(xmlns + "Flyout",
                                            new XAttribute("FlyoutPresenterStyle", "{StaticResource SunriseFlyoutStyle}"),
                                            new XAttribute("Placement", "Bottom"),
                                            new XElement(xmlns + "Grid",
                                                new XAttribute("MinWidth", "220"),
                                                new XElement(xmlns + "Grid.ColumnDefinitions",
                                                    new XElement(xmlns + "ColumnDefinition",
                                                        new XAttribute("Width", "Auto")),
                                                    new XElement(xmlns + "ColumnDefinition",
                                                        new XAttribute("Width", "Auto"))),
                                            new XElement(xmlns + "Image",
                                                new XAttribute("Source",
                                                    "{Binding Converter={StaticResource CachedSVGImageConverter}, ConverterParameter=ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-question-info.svg}"),
                                                new XAttribute("Width", "28"),
                                                new XAttribute("HorizontalAlignment", "Left"),
                                                new XAttribute("VerticalAlignment", "Top"),
                                                new XAttribute("Height", "28"),
                                                new XAttribute("Margin", "12")),
                                            new XElement(xmlns + "TextBlock",
                                                new XAttribute("Foreground", "#000100"),
                                                new XAttribute("FontFamily", "#Segoe UI"),
                                                new XAttribute("Margin", "0 12"),
                                                new XAttribute("FontSize", "15"),
                                                new XAttribute("Grid.Column", "1"),
                                                new XAttribute("Text", "{Binding " + labelFieldName + "}"))))));

                orderHeaders.Add(button);
            }

            // The root declares only the x, local and vm prefixes; every style, brush and
            // converter used inside is looked up by resource key.
            var itemTemplate = new XElement(xmlns + "DataTemplate",
                                    new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                                    new XAttribute(XNamespace.Xmlns + "local", local),
                                    new XAttribute(XNamespace.Xmlns + "vm", vm),
                                    orderHeaders);

            // A new DataTemplate is parsed on each call, so each header group gets its own
            // template instance.
            return XamlReader.Load(itemTemplate.ToString()) as DataTemplate;
        }

        /// <summary>
        /// Handles a click on a column header. The sender is the Button inside a
        /// TortenexSunriseHeader, whose HeaderCommandParameter was set in SetupHeader.
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Only clicks from a button hosted directly in a TortenexSunriseHeader are handled.
            var parentCtrl = btn.Parent as TortenexSunriseHeader;
            if (parentCtrl is null)
            {
                return;
            }

            // GetDefaultSortColumn blanks SortFieldName, so right after a header build no header's
            // field matches. The first click on any column, the default one included, therefore
            // sorts it ascending, and a second click on the same column sorts it descending.
            var param = parentCtrl.HeaderCommandParameter as RelatedlistSortCmdParam;
            // Clicking the current column flips its direction. Clicking another column switches to
            // it and always starts ascending.
            if (CurrentSortColumn.SortFieldName == param.SortFieldName)
            {
                CurrentSortColumn.Ascending = !CurrentSortColumn.Ascending;
            }
            else
            {
                // CurrentSortColumn is changed in place, not replaced, and Sort later stores this
                // same instance on the view model.
                CurrentSortColumn.Ascending = true;
                CurrentSortColumn.RefFieldName = param.RefFieldName;
                CurrentSortColumn.SortFieldName = param.SortFieldName;
                CurrentSortColumn.ColumnHeaderlabel = param.ColumnHeaderlabel;
            }

            // Only the clicked header shows an arrow; all others are cleared.
            foreach (var btnObj in _buttons)
            {
                // update for all buttons.
                if (btnObj == parentCtrl)
                {
                    if (CurrentSortColumn.Ascending)
                    {
                        btnObj.ShowSortUp = true;
                        btnObj.ShowSortDown = false;
                    }
                    else
                    {
                        btnObj.ShowSortUp = false;
                        btnObj.ShowSortDown = true;
                    }
                }
                else
                {
                    // Every other header loses its arrow, including the frozen one unless it was
                    // clicked.
                    btnObj.ShowSortUp = false;
                    btnObj.ShowSortDown = false;
                }
            }

            // Sorting stores the column on the view model and rebuilds the display lines.
            Sort(CurrentSortColumn);
        }
    }
}
