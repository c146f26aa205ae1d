/*
 * Builds the order-line related list as a two-part grid. A frozen left column holds the action
 * cell and the first visible field, and a scrolling right part holds the remaining fields plus
 * split cells per delivery date. Row, section and bundle templates are generated as XAML text from
 * the page's field list, loaded with XamlReader and handed to two template selectors, while
 * SetupHeader builds the matching header halves in code. buildFullRelatedList fixes the call
 * order, because headers and templates share ActionColWidth, _firstColumnWidth and _vmFields.
 * Header clicks store a sort parameter on the order and rebind, which regroups the order's
 * DisplayLines in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Windows.Foundation;
using CommonServiceLocator;
using Microsoft.Graphics.Canvas.Text;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Utils;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using Bind = Microsoft.UI.Xaml.Data.Binding;
using BindMode = Microsoft.UI.Xaml.Data.BindingMode;
using DefnField = Metadata.SeltaVo.Metadata.VaultObject.Field;
using DefnFieldType = Metadata.SeltaVo.Metadata.VaultObject.FieldType;
using FontWeights = Microsoft.UI.Text.FontWeights;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using ListView = Microsoft.UI.Xaml.Controls.ListView;
using MSO = SeltaVo.Model.OrderManagement.MOrderLine;
using SeltaVo.Settings;
using VEFlyout = Microsoft.UI.Xaml.Controls.Flyout;
using VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;
using VEView = SeltaVo.View;

namespace SeltaVo.View.OrderManagement
{
    /// <summary>
    /// Replaces the base list's row, header and column-width logic for order lines. Most overrides
    /// are called from buildFullRelatedList in a fixed sequence, and the instance keeps its
    /// per-build state in fields. Building again therefore rewrites the headers, the width totals
    /// and the templates. _vmFields is the exception: it survives rebuilds until Cleanup clears it,
    /// so a second build reuses the editable-field map from the first.
    /// </summary>
    internal class OrderLineRelatedList : TortenexRelatedListEdit
    {
        /// <summary>
        /// Filter button in the left header's action column. Each SetupHeader call that has an
        /// action column replaces it. Both SetupHeader and Cleanup detach BtnPanelClick from the
        /// old instance before dropping it, so no button ends up with the handler attached twice.
        /// While signing there is no action column, so no new button is created.
        /// </summary>
        private DSButton _btnPanel;
        /// <summary>
        /// Resolved from the service locator when the instance is constructed, before any data
        /// context exists. In this class it is used once per SetupHeader call with the quantity
        /// split enabled, to fetch the delivery_quantity__v definition whose label heads the first
        /// part of the quantity split header.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Declared under the conv prefix on each generated template, so markup inside those
        /// templates can name converter types by that prefix. OrderManagementNamespace is declared
        /// as ord the same way on the section, bundle and left-column templates. LineItemTemplate
        /// declares conv only, so markup added there cannot use the ord prefix.
        /// </summary>
        protected XNamespace ConverterNamespace = "using:SeltaVo.View.Converter";
        protected XNamespace OrderManagementNamespace = "using:SeltaVo.View.OrderManagement";
        /// <summary>
        /// Maps each real field name, never the renamed qty0 or freeGood0, to the edit page's
        /// view-model field. InitVMFields fills it lazily and Cleanup sets it back to null. While
        /// it is null, no field counts as editable: GetFieldForegroundBinding writes the true flag,
        /// and LineItemTemplate adds no per-field click buttons.
        /// </summary>
        private Dictionary<string, ViewModel.VMField> _vmFields;
        /// <summary>
        /// Holds the headers built by the latest SetupHeader call, in header order. SetupHeader
        /// clears it before refilling. columnHeader_Click walks this list to give the clicked
        /// header its arrow and to clear the arrows on every other header, so a header left over
        /// from an earlier build would never be updated.
        /// </summary>
        private List<TortenexSunriseHeader> _columnHeaderButtons = new List<TortenexSunriseHeader>();
        /// <summary>
        /// Holds configured widths keyed by trimmed field name and is filled only in the
        /// constructor. GetColumnWidth checks it before any type-based default. Once construction
        /// finishes, product__v always has an entry, so the product column never falls back to the
        /// standard width.
        /// </summary>
        private Dictionary<string, int> _columnWidths = new();
        /// <summary>
        /// Set by SetupHeader to the action column's width plus the first visible field's width,
        /// and exposed through FirstColumnWidth. The left-column section and bundle templates write
        /// its integer part into their Width. They must therefore be generated after SetupHeader
        /// has run, or they get the previous or zero value.
        /// </summary>
        private double _firstColumnWidth;
        /// <summary>
        /// Sum of GetColumnWidth over every visible field after the first, as SetupHeader counts
        /// them, and exposed through RestColumnsWidth. The Auto columns added for split headers are
        /// not included. A special delivery-discount field still adds its computed width, even
        /// though its header column is switched to Auto right afterwards.
        /// </summary>
        private double _restColumnWidth;
        /// <summary>
        /// Group key passed to HeightSynchronizeHelper for both header grids. The two halves are
        /// linked only because they use this same string, so changing it for one call alone would
        /// let the left and right headers size independently.
        /// </summary>
        private const string HeaderGroupName = "OrderLineRelatedListHeader";

        /// <summary>
        /// Must be set before buildFullRelatedList, because it is read while templates and headers
        /// are generated and its effect is then fixed into the loaded markup. When true, cells
        /// built through GetFieldForegroundBindingExpr take only the selection foreground, editable
        /// cells get no click buttons, split item lists lose their names and per-item buttons, and
        /// the product header gets no filter panel.
        /// </summary>
        public bool IsFromOrderSigaturePage { get; set; }

        /// <summary>
        /// Creates the hosting view and passes this instance to it, so the view can call back into
        /// the list. The same object is kept in Control. BtnPanelClick forwards filter clicks to
        /// it, and Cleanup clears its DataContext.
        /// </summary>
        public override FrameworkElement buildRelatedListUI()
        {
            Control = new ViewOrderLine(this);
            return Control;
        }

        /// <summary>
        /// Reads the width setting only here, so a changed setting affects only instances created
        /// afterwards. The constructor touches no data context or page metadata. Everything that
        /// depends on the order waits for buildFullRelatedList.
        /// </summary>
        public OrderLineRelatedList()
        {
            // The setting is a comma-separated list of "field:width" pairs, for example
            // "product__v:300,quantity__v:120", which gives product__v 300 and quantity__v 120. An
            // empty or missing setting leaves every column on the defaults in GetColumnWidth.
            string displayColumnWidths = TortenexSettings.GetTextWithDefault("om_order_line_column_width__v", string.Empty, "tortenex_settings__v");
            if (!string.IsNullOrEmpty(displayColumnWidths))
            {
                // RemoveEmptyEntries drops the empty pieces left by doubled or trailing commas.
                // For example, "a:10,,b:20," yields only two sections.
                string[] sections = displayColumnWidths.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string section in sections)
                {
                    // An entry is skipped unless it splits into exactly two parts with a non-empty
                    // name and an integer width. For example, "a:1:2", "a" and "a:wide" are all
                    // ignored. A later entry for the same name overwrites an earlier one.
                    string[] sectionFragments = section.Split(':');
                    int width = 0;
                    if (sectionFragments.Length == 2
                        && !string.IsNullOrEmpty(sectionFragments[0])
                        && !string.IsNullOrEmpty(sectionFragments[1])
                        && int.TryParse(sectionFragments[1].Trim(), out width))
                    {
                        // Only the name is trimmed here, while the non-empty checks above run on
                        // the untrimmed pieces, and TryParse gets the trimmed width. So "
                        // quantity__v :120" stores 120 under quantity__v, and " :50" passes the
                        // checks and stores 50 under an empty key that no field name matches.
                        _columnWidths[sectionFragments[0].Trim()] = width;
                    }
                }
            }

            // The product column's minimum width is the measured width of this 49-character string
            // at 14pt Segoe UI. A configured product__v width is kept only when it is wider than
            // that measurement.
            string measurementText = "1234567890123456789012345678901234567890123456789";
            var measurementFormat = new CanvasTextFormat()
            {
                FontSize = 14,
                FontFamily = "Segoe UI"
            };
            // Only the Width of the measured size is used below. The height of the measured text
            // is ignored.
            var textSize = ViewUtils.MeasureTextSize(measurementText, measurementFormat, 9999, 9999);
            // This also covers a product__v width of zero or a negative number from the setting,
            // because the measured width replaces any smaller value.
            if (!_columnWidths.ContainsKey("product__v") || textSize.Width > _columnWidths["product__v"])
            {
                // The width is truncated to int, so a measured 351.7 is stored as 351.
                _columnWidths["product__v"] = (int)textSize.Width;
            }
        }

        internal override FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
            // The order matters here. InitActionColumnWidth must run before SetupHeader and the
            // templates, because both read ActionColWidth. SetupHeader must run before
            // buildRelatedListForView, because the section header templates read
            // _firstColumnWidth, which SetupHeader computes.
            _isFullListView = isFullListView;
            // Each call creates a new panel, so a repeated build discards the previous panel and
            // its list and returns a fresh tree. When there is no data context, this empty panel
            // is returned as it is, and _rl still refers to whatever list an earlier build
            // created.
            _rlControl = new StackPanel();

            if (DataContext == null)
                return _rlControl;

            // This assumes the base data context is a VMOrder. If it is not, the ForSign check
            // below dereferences null.
            VMOrder order = DataContext.BaseDataContext as VMOrder;

            // The panel's DataContext is the order. _rl inherits it once it is added below, and
            // that is what the RLSelectedLine binding, set without a source, resolves against.
            _rlControl.DataContext = order;

            // The list starts in single selection with no separator lines and no swiping. Its
            // container style comes from the application resources. If the resource key is
            // missing, the as-cast leaves ItemContainerStyle null instead of throwing.
            _rl = new OrderTortenexListView()
            {
                SelectionMode = ListViewSelectionMode.Single,
                ItemContainerStyle = Application.Current.Resources["SunriseOrderListItemNoBorderContainer"] as Style,
                NoLines = true,
                IsSwipeEnabled = false
            };
            // An order opened for signing is read-only in this list, so row selection is switched
            // off.
            if (_rl != null && order.ForSign)
            {
                _rl.SelectionMode = ListViewSelectionMode.None;
            }
            // The list style is assigned after the initializer. Properties set locally above keep
            // their local values even if the style also sets them, because local values take
            // precedence over style setters.
            _rl.Style = Application.Current.Resources["SunriseOrderRelatedListView"] as Style;
            // The binding has no Source. It stays unresolved until _rl joins _rlControl further
            // down and inherits the order as its DataContext.
            Bind b = new Bind();
            b.Path = new PropertyPath("RLSelectedLine");
            b.Mode = BindMode.TwoWay;
            // A two-way binding keeps the list's selected row and the order's RLSelectedLine in
            // step. The split-quantity column's visibility binds to Parent.RLSelectedLine.
            _rl.SetBinding(Selector.SelectedItemProperty, b);
            // Caps the list at 500 pixels. When more rows exist than fit, they scroll inside the
            // list instead of making the page taller.
            _rl.MaxHeight = 500;

            // InitVMFields must run before buildRelatedListForView. The templates decide per
            // column whether to add a click button and which foreground to use by looking up
            // _vmFields.
            InitActionColumnWidth();

            SetupHeader();
            // Runs before InitVMFields, which reads EditPage and its VSections.
            InitEditPage();
            InitVMFields();

            // Builds both template selectors from generated markup. The generation reads
            // _vmFields, ActionColWidth, _firstColumnWidth and IsFromOrderSigaturePage, which is
            // why it comes after the three calls above.
            buildRelatedListForView();

            // The list joins the panel only after both selectors are assigned. Its first realized
            // rows therefore already use the order-line templates.
            _rlControl.Children.Add(_rl);

            // Items are supplied last. With the selectors already in place, each display item is
            // matched to a section, bundle or line template as soon as the list realizes it.
            BindItemsSource();

            return _rlControl;
        }

        /// <summary>
        /// This is also the re-entry point after a sort. RebuildDisplayItems regroups the lines
        /// using the order's current RelatedlistSortCmdParam.
        /// </summary>
        internal override void BindItemsSource()
        {
            if (DataContext == null)
                return;

            // A base data context that is not an order makes this method return quietly, leaving
            // ItemsSource as it was.
            VMOrder order = (DataContext.BaseDataContext as VMOrder);

            if (order == null)
                return;

            // ItemsSource is assigned only once. Later calls rely on RebuildDisplayItems changing
            // the DisplayLines collection in place, so the list updates without being reset.
            order.RebuildDisplayItems(false);

            // ItemsSource is checked for null instead of being replaced. Repeated calls from Sort
            // therefore keep the same DisplayLines collection bound, and the list reacts to its
            // in-place changes.
            if(View.ItemsSource == null)
                this.View.ItemsSource = order.DisplayLines;
        }


        /// <summary>
        /// This builds the leading action cell. When ShowDelete is false it shows the line icon,
        /// with a selected and an unselected variant. When ShowDelete is true it shows a delete
        /// button instead. A full-size transparent button underneath selects the row.
        /// </summary>
        internal override XElement CreateActionElement()
        {

            // Namespace of DSButton, so the delete button can be declared in the generated markup
            // under that prefix.
            XNamespace tabletNamespace = "using:Tortenex.CrmDesktop.Views.Controls.DesignSystem";
            // The outer grid paints the selection background and holds a transparent button as its
            // first child. Children added later draw on top of it, so only the parts of the cell
            // not covered by the icon or the delete button reach RLItemSelectedCommand.
            XElement grid1 = new XElement(xmlns + "Grid",
                new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
            new XElement(xmlns + "Button", new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                                                       new XAttribute("Style", "{StaticResource SunriseTransparentButton}")));

            // Two alternatives share this centred grid. With ShowDelete false, the icon group
            // shows, and IsRLSelected picks the plain or the selected icon image, whose visibility
            // also depends on LineIcon through a converter. With ShowDelete true, only the
            // borderless delete button shows, bound to DeleteLineCommand, with its foreground
            // following the selection.
            XElement element = new XElement(xmlns + "Grid",
                new XAttribute("HorizontalAlignment", "Center"),
               new XElement(xmlns + "Grid",
                    new XAttribute("Visibility", "{Binding ShowDelete, Converter={StaticResource BooleanToCollapsedConverter}}"),
                    new XElement(xmlns + "Grid",
                        new XAttribute("Visibility", "{Binding IsRLSelected, Converter={StaticResource BooleanToCollapsedConverter}}"),
                        new XElement(xmlns + "Image",
                            new XAttribute("Visibility", "{Binding LineIcon, Converter={StaticResource LineIconToVisibilityConverter}}"),
                            new XAttribute("Width", "16"),
                            new XAttribute("Height", "16"),
                            new XAttribute("Source", "{Binding LineIcon, Converter={StaticResource LineIconToImageConverter}}"))),
                    new XElement(xmlns + "Grid",
                        new XAttribute("Visibility", "{Binding IsRLSelected, Converter={StaticResource BooleanToVisibilityConverter}}"),
                        new XElement(xmlns + "Image",
                            new XAttribute("Visibility", "{Binding LineIcon, Converter={StaticResource LineIconToVisibilityConverter}}"),
                            new XAttribute("Width", "16"),
                            new XAttribute("Height", "16"),
                            new XAttribute("Source", "{Binding LineIcon, Converter={StaticResource LineIconToImageSelectedConverter}}")))

                     ), new XElement(tabletNamespace + "DSButton",

                                new XAttribute("Visibility", "{Binding ShowDelete, Converter={StaticResource BooleanToVisibilityConverter}}"),
                                new XAttribute("HorizontalAlignment", "Center"),
                                new XAttribute("DSButtonStyle", DSButtonStyle.Borderless),
                                new XAttribute("DSButtonType", DSButtonType.IconOnly),
                                new XAttribute("FontIconGlyph", FontIconGlyphLookup.LookupGlyph(FontIconType.remove)),
                                new XAttribute("FontIconSize", "16"),
                                new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                new XAttribute("Padding", "0"),
                                new XAttribute("Command", "{Binding DeleteLineCommand}")));

            // Added after the button, so the icons and the delete button sit above it in the outer
            // grid's z-order and catch their own clicks.
            grid1.Add(element);

            return grid1;
        }

        /// <summary>
        /// This returns a Foreground binding for the OrderLineColumnForegroundBrushConverter. The
        /// converter parameter is "name;;;flag", where the flag is "false" only when the field has
        /// an editable entry in _vmFields. For example, an editable quantity__v in a split cell
        /// gives "qty0;;;false".
        /// </summary>
        private string GetFieldForegroundBinding(DescribeFieldConfig field, bool isSplit = false)
        {
            string fieldFullName = string.Empty;
            string fieldName = string.Empty;
            if (field != null)
            {
                fieldName = field.DefnField.Name;
                // In split cells, quantity__v and free_goods__v are renamed to qty0 and freeGood0.
                // Those names select the bindings below that reach the row through a named
                // ItemsControl.
                if (isSplit)
                {
                    if ("quantity__v" == fieldName)
                    {
                        fieldName = "qty0";
                    }
                    else if ("free_goods__v" == fieldName)
                    {
                        fieldName = "freeGood0";
                    }
                }

                // The lookup for read-only status uses the real field name, not the renamed qty0
                // or freeGood0. A null field yields an empty parameter and the plain binding.
                if (_vmFields != null && _vmFields.ContainsKey(field.DefnField.Name) && !_vmFields[field.DefnField.Name].ReadOnly)
                {
                    fieldFullName = fieldName + ";;;" + "false";
                }
                else
                {
                    fieldFullName = fieldName + ";;;" + "true";
                }
            }

            // Inside a split ItemsControl item template, the DataContext is a single description
            // string. The binding therefore takes the row's DataContext from the ItemsControl by
            // element name. These names must match the Name attributes given to the quantity and
            // free-goods ItemsControls in LineItemTemplate.
            if ("qty0" == fieldName)
            {
                return "{Binding ElementName=itemsCtrl1, Path=DataContext, Converter={StaticResource OrderLineColumnForegroundBrushConverter}, ConverterParameter=" + fieldFullName + "}";
            }
            else if ("freeGood0" == fieldName)
            {
                return "{Binding ElementName=itemsCtrl2, Path=DataContext, Converter={StaticResource OrderLineColumnForegroundBrushConverter}, ConverterParameter=" + fieldFullName + "}";
            }
            else
            {
                // Outside split cells, the binding passes the row item itself to the converter.
                // For example, an editable quantity__v outside a split cell gives
                // ConverterParameter=quantity__v;;;false, and a read-only or unlisted field gives
                // the same name with true.
                return "{Binding Converter={StaticResource OrderLineColumnForegroundBrushConverter}, ConverterParameter=" + fieldFullName + "}";
            }
        }

        /// <summary>
        /// This runs only once per instance, until Cleanup resets _vmFields to null. It fills the
        /// map with the edit page's custom, non-autonumber fields, excluding the fixed system
        /// fields listed below. Only fields in this map can get a clickable cell or an editable
        /// foreground.
        /// </summary>
        private void InitVMFields()
        {
            if (_vmFields == null)
            {
                // InitControls must populate VSections before the loop reads them. With a null
                // EditPage, the foreach over a null sequence throws.
                EditPage?.InitControls(true);
                // An empty map is a valid result. If no field qualifies, the map stays empty but
                // non-null, this method does nothing on later calls until Cleanup, and no cell is
                // treated as editable.
                _vmFields = new Dictionary<string, ViewModel.VMField>();
                // These names are left out even when they are custom and not autonumber.
                // product__v also gets its own composite cell in both templates, and that cell
                // never receives a field button.
                ISet<string> readonlyFields = new HashSet<string>()
                {
                    "object_type__v",
                    "mobile_id__v",
                    "order__v",
                    "product__v",
                    "product_identifier__v",
                };

                // Fields come from the edit page's sections, not from DescribeControl. A
                // related-list column whose field is not on the edit page is therefore never
                // treated as editable, whatever its metadata says.
                foreach (TortenexSection section in EditPage?.VSections)
                {
                    foreach(TortenexBasePageField basePageField in section?.PageFields)
                    {
                        // Entries of other page-field kinds fail the cast and are skipped, so they
                        // never enter the map.
                        TortenexPageField tortenexPageField = basePageField as TortenexPageField;
                        if (tortenexPageField != null)
                        {
                            DescribeFieldConfig field = tortenexPageField.VMField.DescribeControl;
                            // Autonumber fields and standard, non-custom fields are left out. Only
                            // custom fields can count as editable here.
                            if (!field.DefnField.AutoNumber
                                && field.DefnField.IsCustom
                                && !readonlyFields.Contains(field.DefnField.Name))
                            {
                                VMField vmField = tortenexPageField.VMField;
                                // If a field name repeats across sections, the later section's
                                // VMField replaces the earlier one.
                                _vmFields[field.DefnField.Name] = vmField;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is a transparent button in the field's grid column that sends the field name to
        /// RLItemSelectedColumnCommand. It is added before the cell content, so it sits underneath
        /// it. The cell content has IsHitTestVisible set to false, so clicks fall through to the
        /// button.
        /// </summary>
        private XElement CreateFieldButtonElement(DescribeFieldConfig field, int count)
        {
            // The column uses the same count as the CreateElement call that follows in
            // LineItemTemplate. The button and the content therefore share one cell, and the
            // button is added first.
            return new XElement(xmlns + "Button", new XAttribute("Command", "{Binding RLItemSelectedColumnCommand}"),
                                                    new XAttribute("CommandParameter", field.DefnField.Name??""),
                                                    new XAttribute("Grid.Column", count),
                                                   new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));
        }

        /// <summary>
        /// Checkbox fields get a checkbox cell. Reference fields, other than those to person__sys
        /// or those without a relationship name, and name__v get a reference cell. All other fields
        /// get a text block that is right-aligned for numbers.
        /// </summary>
        internal override XElement CreateElement(DescribeFieldConfig field, int count)
        {
            DefnField fld = field.DefnField;

            // For example, a field whose ReferenceTo is account__v and which has a relationship
            // name counts as a reference field. One referencing person__sys, or one with a null
            // RelationshipOutboundName, falls through to the text block branch.
            bool isReferenceField = !string.IsNullOrEmpty(fld.ReferenceTo) &&
                                      !string.Equals(fld.ReferenceTo, "person__sys") &&
                                      fld.RelationshipOutboundName != null;
            // name__v counts as a name field whatever its type. The Boolean check runs first,
            // though, so a Boolean field named name__v would still get a checkbox.
            bool isNameField = fld.Name.Equals("name__v") ;

            if (field.DefnField.Type == DefnFieldType.Boolean)
            {
                return CreateCheckboxElement(field, count);
            }
            else if (isReferenceField || isNameField)
            {
                string refFields = "";
                if (isReferenceField)
                {
                    // Reference values are read from the row's References dictionary under the
                    // relationship name. name__v binds to the row itself.
                    refFields = "{Binding Path=References[" + fld.RelationshipOutboundName + "]}";
                }
                else
                {
                    refFields = "{Binding}";
                }
                return CreateReferenceElement(field, count, refFields);
            }
            else
            {
                // IsHitTestVisible false lets clicks pass to a field button placed beneath in the
                // same column. The text is capped at 56 pixels high with a character ellipsis, and
                // its style comes from the row's CanEdit through ItalicColorEBlockStyle.
                return new XElement(xmlns + "TextBlock",
                                    new XAttribute("Text", GetBinding(field)),
                                    new XAttribute("Grid.Column", count),
                                    new XAttribute("HorizontalAlignment", field.DefnField.IsNumberFieldType ? "Right" : "Left"),
                                    GetFieldForegroundBindingExpr(field),
                                    new XAttribute("IsHitTestVisible", false),
                                    new XAttribute("MaxHeight", "56"),
                                    new XAttribute("TextTrimming", "CharacterEllipsis"),
                                    new XAttribute("Margin", "15, 0"),
                                    new XAttribute("Style", "{Binding CanEdit, Converter={StaticResource ItalicColorEBlockStyle}}"),
                                    new XAttribute("VerticalAlignment", "Center")
                                 );
            }
        }
        /// <summary>
        /// On the signature page, cells take only the selection foreground, without the editable or
        /// read-only colouring.
        /// </summary>
        private XAttribute GetFieldForegroundBindingExpr(DescribeFieldConfig field)
        {
            if (IsFromOrderSigaturePage)
            {
                return new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}");
            }
            // isSplit is false here, so quantity__v and free_goods__v keep their real names and
            // bind to the row directly, not through a named ItemsControl.
            return new XAttribute("Foreground", GetFieldForegroundBinding(field, false));
        }
        /// <summary>
        /// A reference field shows an italic "Not Available" text whenever the converter, given
        /// "name|relationship", finds the referenced record missing. The value text block sits in
        /// the same grid and is bound to the field's BindProperty with an empty fallback.
        /// </summary>
        protected override XElement CreateReferenceElement(DescribeFieldConfig field, int gridCount, string cmdParameter)
        {
            XElement grid = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", gridCount));
            // The text comes from the message catalog. The English default is used when the
            // catalog has no entry.
            string notAvailableText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");

            // Only fields with a ReferenceTo get the overlay. A name__v field without one shows
            // only the value block.
            if (!string.IsNullOrEmpty(field.DefnField.ReferenceTo))
            {
                XElement latestTextBlock = new XElement(xmlns + "TextBlock",
                                                         new XAttribute("Text", notAvailableText),
                                                         new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                                                         new XAttribute("FontStyle", "Italic"),
                                                         new XAttribute("Visibility", "{Binding Model, Converter={StaticResource NotAvailableStringVisibilityConverter}, ConverterParameter=\"" + field.DefnField.Name + "|" + field.DefnField.RelationshipOutboundName + "\"}")
                                                        );
                grid.Add(latestTextBlock);
            }

            // Doubled braces are literal braces in string.Format. With BindProperty Name, the
            // result is {Binding Path=Name,FallbackValue="", Mode=OneWay}, so a path that cannot
            // be resolved shows empty text.
            string valueText = string.Format(@"{{Binding Path={0},FallbackValue=""{1}"", Mode=OneWay}}", field.BindProperty, string.Empty);
            // Both text blocks share the inner grid's single cell, so the value block lies over
            // the overlay when both are visible. The value wraps, ends with a word ellipsis and is
            // capped at 56 pixels. Its foreground follows the signature-page rule through
            // GetFieldForegroundBindingExpr.
            XElement valueTextBlock = new XElement(xmlns + "TextBlock",
                                                    new XAttribute("Text", valueText),
                                                    new XAttribute("Grid.Column", gridCount),
                                                    new XAttribute("TextWrapping", "Wrap"),
                                                    new XAttribute("TextTrimming", "WordEllipsis"),
                                                    new XAttribute("MaxHeight", "56"),
                                                    GetFieldForegroundBindingExpr(field),
                                                    new XAttribute("FontSize", "{StaticResource Sunrise14}"),
                                                    new XAttribute("HorizontalAlignment", "Left"),
                                                    new XAttribute("VerticalAlignment", "Center"),
                                                    new XAttribute("Style", "{Binding CanEdit, Converter={StaticResource ItalicColorEBlockStyle}}"),
                                                    new XAttribute("Margin", "15,0,0,0")
                                                   );
            grid.Add(valueTextBlock);
            return grid;
        }

        /// <summary>
        /// This builds the line-item template alone, without the assortment selectors that
        /// buildRelatedListForView installs.
        /// </summary>
        protected override DataTemplate BuildDataTemplate()
        {
            XElement xaml = LineItemTemplate();
            // The as-cast gives null if the loaded object is not a DataTemplate. Markup that does
            // not parse makes XamlReader.Load throw.
            DataTemplate dt = XamlReader.Load(xaml.ToString()) as DataTemplate;

            return dt;
        }

        /// <summary>
        /// This is the left-column header for an assortment section. Its width is fixed to
        /// _firstColumnWidth so it lines up with the left header and the first-column cells. It is
        /// hidden when the section has no lines. The toggle button writes IsOpen back, which opens
        /// or closes the section.
        /// </summary>
        private XElement SectionHeaderTemplate()
        {
            // The Width is written as the integer part of _firstColumnWidth when the markup is
            // generated. A later change to that field affects only templates generated afterwards.
            // Lines.Count through CountToVisibility decides whether the band shows at all.
            return new XElement(xmlns+"DataTemplate",
                        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                        new XAttribute(XNamespace.Xmlns + "local", local),
                        new XAttribute(XNamespace.Xmlns + "vm", vm),
                        new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                        new XAttribute(XNamespace.Xmlns + "ord", OrderManagementNamespace),
                        new XElement(xmlns + "Border",
                            new XAttribute("Visibility", "{Binding Lines.Count, Converter={StaticResource CountToVisibility}, Mode=OneWay}"),
                            new XElement(xmlns + "Grid",
                                new XAttribute("Width", (int)_firstColumnWidth),
                                new XElement(xmlns + "Grid.RowDefinitions",
                                    new XElement(xmlns + "RowDefinition",
                                        new XAttribute("Height", "38")
                                    )
                                ),
                                new XElement(xmlns + "ToggleButton",
                                    new XAttribute("Style", "{StaticResource ExpanderStyle1}"),
                                    new XAttribute("Background", "{ThemeResource SubtleFillColorTertiaryBrushSolid}"),
                                    new XAttribute("Padding", "20 0 0 0"),
                                    new XAttribute("Grid.Row", "0"),
                                    new XAttribute("BorderThickness", "0"),
                                    new XAttribute("HorizontalAlignment", "Stretch"),
                                    new XAttribute("VerticalAlignment", "Stretch"),
                                    new XAttribute("HorizontalContentAlignment", "Stretch"),
                                    new XAttribute("IsThreeState", "False"),
                                    new XAttribute("IsChecked", "{Binding IsOpen, Mode=TwoWay}"),
                                    new XElement(xmlns + "ToggleButton.Content",
                                        new XElement(xmlns + "Grid",
                                            new XAttribute("HorizontalAlignment", "Stretch"),
                                            new XElement(xmlns + "Grid.ColumnDefinitions",
                                                new XElement(xmlns + "ColumnDefinition",
                                                    new XAttribute("Width", "30")),
                                                new XElement(xmlns + "ColumnDefinition",
                                                    new XAttribute("Width", "*"))),
                                            new XElement(xmlns + "TextBlock",
                                                new XAttribute("Style", "{StaticResource DownArrow}"),
                                                new XAttribute("Visibility","{Binding IsOpen, Converter={StaticResource BooleanToVisibilityConverter}}"),
                                                new XAttribute("Margin", "0,1,0,0")
                                            ),
                                            new XElement(xmlns + "TextBlock",
                                                new XAttribute("Style", "{StaticResource RightArrow}"),
                                                new XAttribute("Visibility", "{Binding IsOpen, Converter={StaticResource BooleanToCollapsedConverter}}")
                                            ),
                                            new XElement(xmlns+"TextBlock",
                                                new XAttribute("Text", "{Binding Name}"),
                                                new XAttribute("Grid.Column", "1"),
                                                new XAttribute("TextTrimming", "CharacterEllipsis"),
                                                new XAttribute("FontSize", "14"),
                                                new XAttribute("Foreground", "Black")
                                            )
                                        )
                                    )
                                )
                            )
                        )
               );
        }

        /// <summary>
        /// This is the right-hand counterpart of a section header. It is an empty 38-high band with
        /// the same height and background as SectionHeaderTemplate, so both halves of the split
        /// list stay level.
        /// </summary>
        private XElement SectionTemplate()
        {
            // Unlike the left band, this band has no width of its own and paints its background on
            // the outer border. It shows and hides on Lines.Count in the same way, so both halves
            // of a section appear together.
            return new XElement(xmlns + "DataTemplate",
                        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                        new XAttribute(XNamespace.Xmlns + "local", local),
                        new XAttribute(XNamespace.Xmlns + "vm", vm),
                        new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                        new XAttribute(XNamespace.Xmlns + "ord", OrderManagementNamespace),
                        new XElement(xmlns + "Border",
                            new XAttribute("Background", "{ThemeResource SubtleFillColorTertiaryBrushSolid}"),
                            new XAttribute("Visibility", "{Binding Lines.Count, Converter={StaticResource CountToVisibility}, Mode=OneWay}"),
                            new XElement(xmlns + "Grid",

                                new XElement(xmlns + "Grid.RowDefinitions",
                                    new XElement(xmlns +"RowDefinition",
                                        new XAttribute("Height", "38")
                                    )
                                ),
                                new XElement(xmlns + "Grid",
                                    new XElement(xmlns + "TextBlock",
                                        new XAttribute("Text", " "),
                                        new XAttribute("Grid.Column", "1"),
                                        new XAttribute("FontSize", "14"),
                                        new XAttribute("Foreground", "Black")
                                    )
                                )
                            )
                        )
                    );
        }

        /// <summary>
        /// This builds the template for the frozen left column. It holds the optional action column
        /// plus the first visible field only, because the loop breaks after one field.
        /// LineItemTemplate skips that same field, so the two halves never show it twice.
        /// </summary>
        private XElement LineItemFirstColumnTemplate()
        {
            // grid and columnDefs are captured by assignment inside the nested construction below.
            // That lets the code after it add column definitions and cells into the template tree.
            XElement grid = null;
            XElement columnDefs = null;

            // The borders nest in three layers. The outer one draws the right and bottom dividers
            // and hides the row while its section is closed (IsSectionOpen). The middle one paints
            // the contract background from ShowContractColor. The inner grid paints the selection
            // background above that.
            XElement section = new XElement(xmlns + "DataTemplate",
                    new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                    new XAttribute(XNamespace.Xmlns + "local", local),
                    new XAttribute(XNamespace.Xmlns + "vm", vm),
                    new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                    new XAttribute(XNamespace.Xmlns + "ord", OrderManagementNamespace),
                    new XElement(xmlns + "Border",
                        new XAttribute("Background", "{ThemeResource SystemControlBackgroundAltHighBrush}"),
                        new XAttribute("BorderBrush",
                            "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                        new XAttribute("BorderThickness", "0 0 1 1"),
                        new XAttribute("Visibility", "{Binding IsSectionOpen, Converter={StaticResource BooleanToVisibilityConverter}, Mode=OneWay}"),
                        new XElement(xmlns + "Border",
                            new XAttribute("Background",
                                "{Binding ShowContractColor, Converter={StaticResource SunriseContractLineBackConverter}, FallbackValue=\"Transparent\"}"),
                            new XElement(xmlns + "Border",
                                grid = new XElement(xmlns + "Grid",
                                                new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                                                new XAttribute("VerticalAlignment", "Center"),
                                                new XElement(xmlns + "Grid.RowDefinitions",
                                                 new XElement(xmlns + "RowDefinition",
                                                        new XAttribute("Height", DefaultRowHeight)
                                                    )
                                                ),
                                                columnDefs = new XElement(xmlns + "Grid.ColumnDefinitions")
                                            )
                                     )
                          )

                   )
               );

            // This transparent button covers all columns of the left cell, because its ColumnSpan
            // is set to the final count after the loop. Clicking anywhere in the cell selects the
            // row.
            XElement btn1 = new XElement(xmlns + "Button", new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                                   new XAttribute("Grid.Column", "0"),
                                   new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));

            // Added before any cell, so the cells draw over it and the button receives only the
            // clicks they let through.
            grid.Add(btn1);

            // Fetched once per template build, not per row. The text is fixed into the generated
            // markup and stays the same until the templates are rebuilt.
            string notAvailableText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");

            int count = 0;
            // With an action column, the field columns start at index 1. Without one, which is the
            // case on the signature page, they start at 0.
            if (ActionColWidth != null)
            {
                count = 1;
                // The action column takes ActionColWidth, which is 40 or 55 from
                // InitActionColumnWidth. The action cell from CreateActionElement has no
                // Grid.Column, so it lands in column 0.
                XElement actionColumn = new XElement(xmlns + "ColumnDefinition",
                                        new XAttribute("Width", ActionColWidth.Value));
                columnDefs.Add(actionColumn);
                grid.Add(CreateActionElement());
            }

            // Hidden fields are skipped before anything is added. The first field that ToHide lets
            // through becomes the frozen column, whatever its position in PageFields.
            foreach (DescribeFieldConfig field in DescribeControl.PageFields)
            {
                if (ToHide(field))
                    continue;

                // For product__v, the width is the measured product width from the constructor,
                // unless the setting gives a larger value.
                XElement columnDef = new XElement(xmlns + "ColumnDefinition",
                                                    new XAttribute("Width", GetColumnWidth(field, count).ToString())
                                                 );

                columnDefs.Add(columnDef);

                // Field names are compared through GetFieldName here and in the header.
                // InitVMFields and the foreground lookup key on DefnField.Name instead.
                string fieldName = field.GetFieldName();
                // The product cell is placed at Grid.Column 0, not at count. With an action column
                // present, it therefore overlaps the action cell. The action column's width is
                // added into _firstColumnWidth in SetupHeader.
                if (fieldName == "product__v")
                {
                    // This shows three lines: the product name, or an italic "Not Available" when
                    // the name is empty, and then the product identifier. MaxLines for the name
                    // comes from the identifier through a converter, which lets the name use more
                    // lines when there is no identifier. The cap is MaxHeight 71.
                    XElement productSection = new XElement(xmlns + "StackPanel",
                                                    new XAttribute("Grid.Column", 0),
                                                    new XAttribute("Orientation", "Vertical"),
                                                    new XAttribute("VerticalAlignment", "Center"),
                                                    new XAttribute("MaxHeight", "71"),
                                                    new XElement(xmlns + "TextBlock",
                                                        new XAttribute("HorizontalAlignment", "Left"),
                                                        new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                        new XAttribute("TextTrimming", "CharacterEllipsis"),                                                        
                                                        new XAttribute("IsHitTestVisible", false),
                                                        new XAttribute("MaxLines", "{Binding Product.Product.product_identifier__v, Converter={StaticResource OrderLineStringToMaxLinesConverter}}"),
                                                        new XAttribute("Margin", "15, 0"),
                                                        new XAttribute("Style", "{Binding CanEdit, Converter={StaticResource ItalicColorEBlockStyle}}"),
                                                        new XAttribute("Visibility", "{Binding Product.Product.Name, Converter={StaticResource StringToVisibility}, FallbackValue=Collapsed}"),
                                                        new XAttribute("Text", "{Binding Product.Product.Name}")
                                                    ),
                                                    new XElement(xmlns + "TextBlock",
                                                        new XAttribute("Text", notAvailableText),
                                                        new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                                                        new XAttribute("IsHitTestVisible", false),
                                                        new XAttribute("Visibility", "{Binding Product.Product.Name, Converter={StaticResource EmptyToVisibility}, FallbackValue=Visible}"),
                                                        new XAttribute("FontStyle", "Italic")
                                                    ),
                                                    new XElement(xmlns + "TextBlock",
                                                        new XAttribute("HorizontalAlignment", "Left"),
                                                        new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseSubRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                        new XAttribute("IsHitTestVisible", false),
                                                        new XAttribute("TextTrimming", "CharacterEllipsis"),
                                                        new XAttribute("Margin", "15, 0"),
                                                        new XAttribute("Style", "{Binding CanEdit, Converter={StaticResource SubItalicColorEBlockStyle}}"),
                                                        new XAttribute("Visibility", "{Binding Product.Product.product_identifier__v, Converter={StaticResource StringToVisibility}}"),
                                                        new XAttribute("MaxLines", "1"),
                                                        new XAttribute("Text", "{Binding Product.Product.product_identifier__v}")
                                                    )
                                                 );
                    // productGrid takes grid column count, and then count moves on. The
                    // StackPanel's Grid.Column 0 above refers to productGrid's own star column.
                    // The split-error icon and the quantity sit in its two Auto columns to the
                    // right.
                    XElement productGrid =  new XElement(xmlns + "Grid", new XAttribute("Grid.Column", count++),
                                                         new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                                                         new XElement(xmlns + "Grid.ColumnDefinitions",
                                                             new XElement(xmlns + "ColumnDefinition",
                                                                new XAttribute("Width", "*")
                                                             ),
                                                             new XElement(xmlns + "ColumnDefinition",
                                                                new XAttribute("Width", "Auto")
                                                             ),
                                                             new XElement(xmlns + "ColumnDefinition",
                                                                new XAttribute("Width", "Auto")
                                                             )
                                                        ));

                    // The inner grid is laid out as product text, then a split-error icon, then
                    // the line quantity. The selected and unselected variants of each icon swap on
                    // IsRLSelected.
                    XElement splitErrorCol = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", 1), new XAttribute("Visibility", "{Binding IsSplitError, Converter={StaticResource BooleanToVisibilityConverter}}"));
                    XElement splitErrorIconNotSelected = new XElement(xmlns + "Image", new XAttribute("Style", "{StaticResource SplitErrorNotSelected}"),
                                                                new XAttribute("IsHitTestVisible", false),
                                                                new XAttribute("Visibility", "{Binding IsRLSelected, Converter={StaticResource BooleanToCollapsedConverter}}"));
                    XElement splitErrorIconSelected = new XElement(xmlns + "Image", new XAttribute("Style", "{StaticResource SplitErrorSelected}"),
                                                                    new XAttribute("IsHitTestVisible", false),
                                                                    new XAttribute("Visibility", "{Binding IsRLSelected, Converter={StaticResource BooleanToVisibilityConverter}}"));

                    // At most one icon shows, chosen by IsRLSelected. The whole column is visible
                    // only while the line's IsSplitError is true, so its Auto column takes no
                    // width otherwise.
                    splitErrorCol.Add(splitErrorIconNotSelected);
                    splitErrorCol.Add(splitErrorIconSelected);


                    // MinWidth 46 reserves room for the quantity column whenever it shows. It
                    // shows only while the parent order's ShowLineQuantity is true.
                    XElement quantityColumn = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", 2),
                                                                            new XAttribute("MinWidth", 46),
                                                                            new XAttribute("Visibility", "{Binding Parent.ShowLineQuantity, Converter={StaticResource BooleanToVisibilityConverter}}"));
                    // For fixed kit items, the display quantity replaces the stored quantity.
                    XElement quantityElement = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding OrderLine.quantity__v, Converter={StaticResource ValueToViewOnRelatedListEdit}, ConverterParameter=order_line__v.quantity__v}"),
                                                              new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                              new XAttribute("HorizontalAlignment", "Right"),
                                                              new XAttribute("IsHitTestVisible", false),
                                                              new XAttribute("Margin", "5 0 16 0"),
                                                              new XAttribute("FontWeight", "Bold"),
                                                              new XAttribute("Foreground", "{StaticResource LightestTextGrey}"),
                                                              new XAttribute("Visibility", "{Binding FixedKitItem, Converter={StaticResource BooleanToCollapsedConverter}}"),
                                                              new XAttribute("VerticalAlignment", "Center"));
                    // The two quantity blocks swap on FixedKitItem. Both use the converter with
                    // the order_line__v.quantity__v parameter, so the stored quantity and the
                    // display quantity are formatted the same way.
                    XElement displayQuantityElement = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding OrderLine.DisplayQuantity, Converter={StaticResource ValueToViewOnRelatedListEdit}, ConverterParameter=order_line__v.quantity__v}"),
                                                                      new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                      new XAttribute("HorizontalAlignment", "Right"),
                                                                      new XAttribute("IsHitTestVisible", false),
                                                                      new XAttribute("Margin", "5 0 16 0"),
                                                                      new XAttribute("FontWeight", "Bold"),
                                                                      new XAttribute("Foreground", "{StaticResource LightestTextGrey}"),
                                                                      new XAttribute("Visibility", "{Binding FixedKitItem, Converter={StaticResource BooleanToVisibilityConverter}}"),
                                                                      new XAttribute("VerticalAlignment", "Center"));
                    quantityColumn.Add(quantityElement);
                    quantityColumn.Add(displayQuantityElement);

                    productGrid.Add(productSection);
                    productGrid.Add(splitErrorCol);
                    // The children are added in column order: text, icon, then quantity. Each one
                    // also sets Grid.Column, so the order matters only for overlap with btn0.
                    productGrid.Add(quantityColumn);

                    // This button spans all three inner columns and is added last, so it is on top
                    // and catches clicks anywhere in the product cell.
                    XElement btn0 = new XElement(xmlns + "Button", new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                                                       new XAttribute("Grid.Column", "0"),
                                                       new XAttribute("Grid.ColumnSpan", "3"),
                                                       new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));
                    productGrid.Add(btn0);

                    // The composite cell stands in for what CreateElement would produce for
                    // product__v, so the generic reference handling is not used for the product in
                    // the frozen column.
                    grid.Add(productGrid);
                }
                else
                {
                    // Any other first field goes through CreateElement at the current column. No
                    // field button is added in the frozen column, even for a field that _vmFields
                    // marks editable.
                    XElement columnChild = CreateElement(field, count++);
                    grid.Add(columnChild);
                }

                // Only the first visible field belongs to the frozen column, so the loop stops
                // after one field.
                break;
            }

            // count is the number of grid columns used. For example, with an action column and the
            // product field, it is 2.
            btn1.Add(new XAttribute("Grid.ColumnSpan", count));

            // The returned markup is loaded by buildRelatedListForView twice, once for normal
            // lines and once for bundle lines.
            return section;
        }

        /// <summary>
        /// Height of every row grid in the line templates and of the inner row of each split cell.
        /// Section and bundle bands use a fixed 38 instead.
        /// </summary>
        public override string DefaultRowHeight
        {
            get
            {
                return "40";
            }
        }

        /// <summary>
        /// This builds the template for the scrolling part of a row. The first visible field is
        /// skipped, because it is shown by LineItemFirstColumnTemplate. Special delivery-discount
        /// fields get no plain column. After each field, the split mode may append a split cell.
        /// Column order and count must match the header built by SetupHeader, or cells and headers
        /// will drift apart.
        /// </summary>
        private XElement LineItemTemplate()
        {
            // Captured the same way as in LineItemFirstColumnTemplate, so the loop can add
            // definitions and cells after the tree is built.
            XElement grid = null;
            XElement columnDefs = null;

            // Unlike the left template, this one declares no ord prefix and has no row-wide
            // transparent button. Clicks in this part reach only the per-field buttons of editable
            // fields and the per-item buttons in split cells.
            XElement itemTemplate = new XElement(xmlns + "DataTemplate",
                                          new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                                          new XAttribute(XNamespace.Xmlns + "local", local),
                                          new XAttribute(XNamespace.Xmlns + "vm", vm),
                                          new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                                          new XElement(xmlns + "Border",
                                              new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                                              new XAttribute("BorderThickness", "0 0 1 1"),
                                              new XAttribute("Visibility", "{Binding IsSectionOpen, Converter={StaticResource BooleanToVisibilityConverter}, Mode=OneWay}"),
                                              new XElement(xmlns + "Border",
                                                  new XAttribute("Background", "{Binding ShowContractColor, Converter={StaticResource SunriseContractLineBackConverter}, FallbackValue=\"Transparent\"}"),
                                                  grid = new XElement(xmlns + "Grid",
                                                                      new XAttribute("VerticalAlignment", "Center"),
                                                                      new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                                                                      new XElement(xmlns + "Grid.RowDefinitions",
                                                                          new XElement(xmlns + "RowDefinition",
                                                                            new XAttribute("Height", DefaultRowHeight)
                                                                          )
                                                                      ),
                                                                      columnDefs = new XElement(xmlns + "Grid.ColumnDefinitions")
                                                  )
                                              )
                                          )
                                    );


            // count is the next free grid column of this part. It moves on only when a column
            // definition is added, which keeps cell indexes and definitions in step.
            int count = 0;
            // Whether free_goods__v is on the page decides if free_goods_rule__v gets a free-goods
            // split column of its own. This is computed over all fields, including hidden ones.
            bool hasFreeGoods = DescribeControl.PageFields.Any(x => x.DefnField.Name == "free_goods__v");
            // Cleared on the first visible field, which the left template already shows.
            bool isFirstColumn = true;

            string notAvailableText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");            

            // The loop visits fields in the same order and applies the same ToHide test as
            // SetupHeader. That shared walk is what lines a header column up with its cells.
            foreach (DescribeFieldConfig field in DescribeControl.PageFields)
            {
                if (ToHide(field))
                    continue;

                // The first visible field only clears the isFirstColumn flag. Special
                // delivery-discount fields never get a plain column here and appear only as split
                // cells below.
                if (!isFirstColumn && !MOrderLine.SpecialDiscountDeliveryFields.Contains(field.GetFieldName()))
                {
                    // A plain column takes its width from GetColumnWidth, the same source as its
                    // header column in SetupHeader.
                    var columnDef = new XElement(xmlns + "ColumnDefinition",
                                                        new XAttribute("Width", GetColumnWidth(field, count).ToString()));
                    columnDefs.Add(columnDef);

                    // The product cell is placed at Grid.Column 0. This path is reached only when
                    // product__v is not the first visible field.
                    if (field.GetFieldName() == "product__v")
                    {
                        // This StackPanel sits in productGrid's star column. Unlike the
                        // frozen-column version, the name uses GetFieldForegroundBindingExpr, is
                        // fixed at two lines, the stack is capped at 56, and the name block
                        // accepts hits.
                        XElement productSection = new XElement(xmlns + "StackPanel",
                                            new XAttribute("Grid.Column", 0),
                                            new XAttribute("Orientation", "Vertical"),
                                            new XAttribute("VerticalAlignment", "Center"),
                                            new XAttribute("MaxHeight", "56"),
                                            new XElement(xmlns + "TextBlock",
                                                 new XAttribute("HorizontalAlignment", "Left"),
                                                 GetFieldForegroundBindingExpr(field),
                                                 new XAttribute("TextTrimming", "CharacterEllipsis"),
                                                 new XAttribute("MaxLines", "2"),
                                                 new XAttribute("Margin", "15, 0"),
                                                 new XAttribute("Visibility", "{Binding Product.Product.Name, Converter={StaticResource StringToVisibility}, FallbackValue=Collapsed}"),
                                                 new XAttribute("Style", "{Binding CanEdit, Converter={StaticResource ItalicColorEBlockStyle}}"),
                                                 new XAttribute("Text", "{Binding Product.Product.Name}")
                                            ),

                                            new XElement(xmlns + "TextBlock",
                                                new XAttribute("Text", notAvailableText),
                                                new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                                                new XAttribute("IsHitTestVisible", false),
                                                new XAttribute("Visibility", "{Binding Product.Product.Name, Converter={StaticResource EmptyToVisibility}, FallbackValue=Visible}"),
                                                new XAttribute("FontStyle", "Italic")
                                            ),

                                            new XElement(xmlns + "TextBlock",
                                                new XAttribute("HorizontalAlignment", "Left"),
                                                new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseSubRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                new XAttribute("TextTrimming", "CharacterEllipsis"),
                                                new XAttribute("Margin", "15, 0"),
                                                new XAttribute("Style", "{Binding CanEdit, Converter={StaticResource SubItalicColorEBlockStyle}}"),
                                                new XAttribute("Visibility", "{Binding Product.Product.product_identifier__v, Converter={StaticResource StringToVisibility}}"),
                                                 new XAttribute("Text", "{Binding Product.Product.product_identifier__v}")

                                            )
                                        );
                        // The inner columns are product text (*), the split-error icon (30) and
                        // the quantity (40). In this variant, the quantity is visible only while
                        // some row is selected (Parent.RLSelectedLine).
                        XElement productGrid = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", count++),
                                                            new XElement(xmlns + "Grid.ColumnDefinitions",
                                                                new XElement(xmlns + "ColumnDefinition",
                                                                    new XAttribute("Width", "*")
                                                                ),
                                                                new XElement(xmlns + "ColumnDefinition",
                                                                    new XAttribute("Width", "30")
                                                                ),
                                                                new XElement(xmlns + "ColumnDefinition",
                                                                    new XAttribute("Width", "40")
                                                                )
                                                        ));

                        XElement splitErrorCol = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", 1), new XAttribute("Visibility", "{Binding IsSplitError, Converter={StaticResource BooleanToVisibilityConverter}}"));
                        XElement splitErrorIconNotSelected = new XElement(xmlns + "Image", new XAttribute("Style", "{StaticResource SplitErrorNotSelected}"),
                                                                    new XAttribute("Visibility", "{Binding IsRLSelected, Converter={StaticResource BooleanToCollapsedConverter}}"));
                        XElement splitErrorIconSelected = new XElement(xmlns + "Image", new XAttribute("Style", "{StaticResource SplitErrorSelected}"),
                                                                        new XAttribute("Visibility", "{Binding IsRLSelected, Converter={StaticResource BooleanToVisibilityConverter}}"));

                        splitErrorCol.Add(splitErrorIconNotSelected);
                        splitErrorCol.Add(splitErrorIconSelected);


                        XElement quantityColumn = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", 2),
                                                                                new XAttribute("Visibility", "{Binding Parent.RLSelectedLine, Converter={StaticResource ObjectToVisible}}"));
                        XElement quantityElement = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding OrderLine.quantity__v, Converter={StaticResource ValueToViewOnRelatedListEdit}, ConverterParameter=order_line__v.quantity__v}"),
                                                                  new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                  new XAttribute("HorizontalAlignment", "Right"),
                                                                  new XAttribute("FontWeight", "Bold"),
                                                                  new XAttribute("Foreground", "{StaticResource LightestTextGrey}"),
                                                                  new XAttribute("Visibility", "{Binding FixedKitItem, Converter={StaticResource BooleanToCollapsedConverter}}"),
                                                                  new XAttribute("VerticalAlignment", "Center"));
                        XElement displayQuantityElement = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding OrderLine.DisplayQuantity, Converter={StaticResource ValueToViewOnRelatedListEdit}, ConverterParameter=order_line__v.quantity__v}"),
                                                                      new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                      new XAttribute("HorizontalAlignment", "Right"),
                                                                      new XAttribute("FontWeight", "Bold"),
                                                                      new XAttribute("Foreground", "{StaticResource LightestTextGrey}"),
                                                                      new XAttribute("Visibility", "{Binding FixedKitItem, Converter={StaticResource BooleanToVisibilityConverter}}"),
                                                                      new XAttribute("VerticalAlignment", "Center"));
                        quantityColumn.Add(quantityElement);
                        quantityColumn.Add(displayQuantityElement);

                        productGrid.Add(productSection);
                        productGrid.Add(splitErrorCol);
                        productGrid.Add(quantityColumn);

                        // No button is added for product__v in this part, and product__v is
                        // excluded from _vmFields, so this product cell starts no field command.
                        grid.Add(productGrid);
                    }
                    else
                    {
                        // A click button is added only for fields that are editable and only off
                        // the signature page. Read-only columns therefore do not react to clicks.
                        if (!IsFromOrderSigaturePage && _vmFields != null && _vmFields.ContainsKey(field.GetFieldName()) && !_vmFields[field.GetFieldName()].ReadOnly)
                        {
                            XElement fieldButtonElement = CreateFieldButtonElement(field, count);
                            grid.Add(fieldButtonElement);
                        }
                        // count moves on only after both the button and the content have used it,
                        // so the pair shares one column.
                        XElement columnChild = CreateElement(field, count++);
                        grid.Add(columnChild);
                    }
                }
                else
                {
                    // The first visible field adds no column here, so count does not move for it.
                    isFirstColumn = false;
                }

                    // Split columns are added for every visible field, including the first. For
                    // example, if quantity__v is the first field, its split cell still appears in
                    // the scrolling part.
                    if (MOrder.NewSplitModeEnabled())
                    {
                        // The quantity split cell has three parts: the total delivery quantity
                        // (220), the remaining quantity (220), and one 220-wide cell per delivery
                        // date. These match the 220/220/Auto header grid in SetupHeader. The cell
                        // collapses when the order has no delivery dates.
                        if (field.GetFieldName() == "quantity__v")
                        {
                            // The Auto width lets the split cell grow with the number of delivery
                            // dates. The cell below uses count before it is incremented at the end
                            // of this branch.
                            XElement quantityColumnDef = new XElement(xmlns + "ColumnDefinition",
                                                        new XAttribute("Width", "Auto"));
                            columnDefs.Add(quantityColumnDef);

                            // Two rectangles layer the split background, whose opacity is set by
                            // the row, under the selection highlight.
                            var splitRelatedListField = new XElement(xmlns + "Grid",
                                            new XAttribute("Grid.Column", count),
                                            new XAttribute("Background", "Transparent"),
                                            new XAttribute(x + "Name", "SplitField"),
                                            new XAttribute("Visibility", "{Binding Parent.DeliveryDates.Count, Converter={StaticResource CountToVisibility}, Mode=OneWay}"),
                                            new XElement(xmlns + "Rectangle",
                                                            new XAttribute(xmlns + "Fill", "{StaticResource SplitBackGround}"),
                                                            new XAttribute(xmlns + "Opacity", "{Binding BackGroundOpacity}")),
                                            new XElement(xmlns + "Rectangle",
                                                            new XAttribute(xmlns + "Fill", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"))
                                            );

                            XElement gridColumnDefs = new XElement(xmlns + "Grid",
                                                                    new XAttribute("VerticalAlignment", "Center"),
                                                                     new XElement(xmlns + "Grid.RowDefinitions",
                                                                             new XElement(xmlns + "RowDefinition",
                                                                                new XAttribute("Height", DefaultRowHeight)
                                                                             )
                                                                     ),
                                                                    new XElement(xmlns + "Grid.ColumnDefinitions",
                                                                                    new XElement(xmlns + "ColumnDefinition",
                                                                                        new XAttribute("Width", "220")
                                                                                    ),
                                                                                    new XElement(xmlns + "ColumnDefinition",
                                                                                        new XAttribute("Width", "220")
                                                                                    ),
                                                                                    new XElement(xmlns + "ColumnDefinition",
                                                                                        new XAttribute("Width", "Auto")
                                                                                    )
                                                                     )
                                                                 );
                            // Shows the line's delivery_quantity__v, right-aligned and capped at
                            // 220, inside the first inner column.
                            XElement deliveryQuantityElement = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding Path=OrderLine.delivery_quantity__v}"),
                                                                             new XAttribute("Grid.Column", "0"),
                                                                              new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                              new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                                              new XAttribute("MaxWidth", "220"),
                                                                              new XAttribute("HorizontalAlignment", "Right"),
                                                                              new XAttribute("Margin", "15, 0"),
                                                                              new XAttribute("VerticalAlignment", "Center"));

                            // The colour of the remaining quantity comes from its value through
                            // RemainingFieldColorConverter.
                            XElement remainingElement = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding Path=Remaining}"),
                                                                              new XAttribute("Grid.Column", "1"),
                                                                               new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                               new XAttribute("MaxWidth", "220"),
                                                                             new XAttribute("HorizontalAlignment", "Right"),
                                                                             new XAttribute("Margin", "15, 0"),
                                                                             new XAttribute("VerticalAlignment", "Center"),
                                                                               new XAttribute("Foreground", "{Binding Remaining, Converter={StaticResource RemainingFieldColorConverter}}"));

                            XElement itemsControl = null;
                            // On the signature page, the items have no name and no per-item
                            // button, and they take only the selection foreground. Nothing in this
                            // split cell starts a command.
                            if (IsFromOrderSigaturePage)
                            {
                                itemsControl = new XElement(xmlns + "ItemsControl",
                                                                       new XAttribute("Grid.Column", "2"),
                                                                       new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                                       new XAttribute("ItemsSource", "{Binding Path=RawSplitQuantityDescription}"),
                                                                       new XElement(xmlns + "ItemsControl.ItemTemplate",
                                                                           new XElement(xmlns + "DataTemplate",
                                                                                new XElement(xmlns + "Grid",
                                                                                            new XAttribute("Width", "220"),
                                                                                            new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding}"),
                                                                                                            new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                                                            new XAttribute("HorizontalAlignment", "Right"),
                                                                                                            new XAttribute("Margin", "15, 0"),
                                                                                                            new XAttribute("VerticalAlignment", "Center")
                                                                                                            )
                                                                                            )
                                                                                      )
                                                                                    ),
                                                                                new XElement(xmlns + "ItemsControl.ItemsPanel",
                                                                                    new XElement(xmlns + "ItemsPanelTemplate",
                                                                                        new XElement(xmlns + "StackPanel",
                                                                                            new XAttribute("Orientation", "Horizontal")
                                                                                        )
                                                                                    )
                                                                                )
                                                                       );
                            }
                            else
                            {
                                // The name itemsCtrl1 is required. Foreground bindings and the
                                // item buttons reach the row's DataContext through it, because
                                // each item's own DataContext is a string.
                                itemsControl = new XElement(xmlns + "ItemsControl",
                                                                        new XAttribute("Name", "itemsCtrl1"),
                                                                       new XAttribute("Grid.Column", "2"),
                                                                       new XAttribute("ItemsSource", "{Binding Path=RawSplitQuantityDescription}"),
                                                                       new XElement(xmlns + "ItemsControl.ItemTemplate",
                                                                           new XElement(xmlns + "DataTemplate",
                                                                                new XElement(xmlns + "Grid",
                                                                                            new XAttribute("Width", "220"),
                                                                                            new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding}"),
                                                                                                            new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                                                            new XAttribute("Foreground", GetFieldForegroundBinding(field, true)),
                                                                                                            new XAttribute("HorizontalAlignment", "Right"),
                                                                                                            new XAttribute("Margin", "15, 0"),
                                                                                                            new XAttribute("VerticalAlignment", "Center")
                                                                                                            ),
                                                                                           new XElement(xmlns + "Button", new XAttribute("Command", "{Binding ElementName=itemsCtrl1, Path=DataContext.RLItemSelectedColumnCommand}"),
                                                                                                                new XAttribute("CommandParameter", "{Binding RelativeSource={RelativeSource Mode=TemplatedParent}, Converter={StaticResource OrderLineDeliveryDatesIndexConverter}, ConverterParameter=qty}"),
                                                                                                                 new XAttribute("Style", "{StaticResource SunriseTransparentButton}")
                                                                                            )
                                                                                            )
                                                                                      )
                                                                                    ),
                                                                                new XElement(xmlns + "ItemsControl.ItemsPanel",
                                                                                    new XElement(xmlns + "ItemsPanelTemplate",
                                                                                        new XElement(xmlns + "StackPanel",
                                                                                            new XAttribute("Orientation", "Horizontal")
                                                                                        )
                                                                                    )
                                                                                )
                                                                       );
                            }


                            // Added in inner-column order 0, 1 and 2. Each also sets Grid.Column,
                            // so the list works even if the order changes.
                            gridColumnDefs.Add(deliveryQuantityElement);
                            gridColumnDefs.Add(remainingElement);
                            gridColumnDefs.Add(itemsControl);

                            // The inner layout is added after the two rectangles, so the split
                            // tint and the selection highlight lie behind the text.
                            splitRelatedListField.Add(gridColumnDefs);

                            // With the split mode on, a quantity__v that is the first visible
                            // field still gets this cell in the scrolling part, at column 0.
                            grid.Add(splitRelatedListField);
                            // The split cell takes a grid column of its own, so the next field's
                            // column index moves up by one.
                            count++;
                        }
                        else if (!hasFreeGoods && field.GetFieldName() == "free_goods_rule__v" || field.GetFieldName() == "free_goods__v")
                        {
                            // && binds tighter than ||. free_goods__v gets this cell whenever it
                            // is visible, and free_goods_rule__v gets it only when no
                            // free_goods__v field exists on the page. If free_goods__v exists but
                            // is hidden, neither field gets the cell.
                            XElement freeGoodsColumnDef = new XElement(xmlns + "ColumnDefinition",
                                                        new XAttribute("Width", "Auto"));
                            columnDefs.Add(freeGoodsColumnDef);

                            // The outer grid hides the whole cell when the row cannot split free
                            // goods manually. The inner grid hides it when the order has no
                            // delivery dates.
                            var splitRelatedListField = new XElement(xmlns + "Grid",
                                            new XAttribute("Grid.Column", count),
                                            new XAttribute("Visibility", "{Binding CanManualSplitFree, Converter={StaticResource BooleanToVisibilityConverter}, Mode=OneWay}"));

                            var split = new XElement(xmlns + "Grid",
                                            new XAttribute("Grid.Column", count),
                                            new XAttribute("Background", "Transparent"),
                                            new XAttribute("Visibility", "{Binding Parent.DeliveryDates.Count, Converter={StaticResource CountToVisibility}, Mode=OneWay}"),
                                            new XElement(xmlns + "Rectangle",
                                                            new XAttribute(xmlns + "Fill", "{StaticResource SplitBackGround}"),
                                                            new XAttribute(xmlns + "Opacity", "{Binding BackGroundOpacity}")),
                                            new XElement(xmlns + "Rectangle",
                                                            new XAttribute(xmlns + "Fill", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"))
                                            );

                            // One Auto column holds the free-goods items per date. This cell has
                            // no total or Remaining parts, unlike the quantity cell.
                            XElement gridColumnDefs = new XElement(xmlns + "Grid",
                                                                     new XAttribute("VerticalAlignment", "Center"),
                                                                     new XElement(xmlns + "Grid.RowDefinitions",
                                                                             new XElement(xmlns + "RowDefinition",
                                                                                new XAttribute("Height", DefaultRowHeight)
                                                                             )
                                                                     ),
                                                                   new XElement(xmlns + "Grid.ColumnDefinitions",
                                                                                   new XElement(xmlns + "ColumnDefinition",
                                                                                       new XAttribute("Width", "Auto")
                                                                                   )
                                                                    ));

                            // Stays null until one of the two branches below assigns it, and both
                            // branches do, so the cell always receives an ItemsControl.
                            XElement itemsControl = null;
                            if (IsFromOrderSigaturePage)
                            {
                                itemsControl = new XElement(xmlns + "ItemsControl",
                                                                       new XAttribute("Grid.Column", "0"),
                                                                       new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                                       new XAttribute("ItemsSource", "{Binding Path=RawSplitFreeGoodsDescription}"),
                                                                       new XElement(xmlns + "ItemsControl.ItemTemplate",
                                                                           new XElement(xmlns + "DataTemplate",
                                                                                new XElement(xmlns + "Grid",
                                                                                            new XAttribute("Width", "220"),
                                                                                            new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding}"),
                                                                                                            new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                                                            new XAttribute("HorizontalAlignment", "Right"),
                                                                                                            new XAttribute("Margin", "15, 0"),
                                                                                                            new XAttribute("VerticalAlignment", "Center")
                                                                                                            )
                                                                                            )
                                                                                      )
                                                                                    ),
                                                                                new XElement(xmlns + "ItemsControl.ItemsPanel",
                                                                                    new XElement(xmlns + "ItemsPanelTemplate",
                                                                                        new XElement(xmlns + "StackPanel",
                                                                                            new XAttribute("Orientation", "Horizontal")
                                                                                        )
                                                                                    )
                                                                                )
                                                                       );
                            }
                            else
                            {
                                // The name itemsCtrl2 matches the freeGood0 foreground binding in
                                // GetFieldForegroundBinding.
                                itemsControl = new XElement(xmlns + "ItemsControl",
                                                                       new XAttribute("Name", "itemsCtrl2"),
                                                                       new XAttribute("Grid.Column", "0"),
                                                                       new XAttribute("ItemsSource", "{Binding Path=RawSplitFreeGoodsDescription}"),
                                                                       new XElement(xmlns + "ItemsControl.ItemTemplate",
                                                                           new XElement(xmlns + "DataTemplate",
                                                                                new XElement(xmlns + "Grid",
                                                                                            new XAttribute("Width", "220"),
                                                                                            new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding}"),
                                                                                                            new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                                                            new XAttribute("Foreground", GetFieldForegroundBinding(field, true)),
                                                                                                            new XAttribute("HorizontalAlignment", "Right"),
                                                                                                            new XAttribute("Margin", "15, 0"),
                                                                                                            new XAttribute("VerticalAlignment", "Center")
                                                                                                            ),
                                                                                           new XElement(xmlns + "Button", new XAttribute("Command", "{Binding ElementName=itemsCtrl2, Path=DataContext.RLItemSelectedColumnCommand}"),
                                                                                                                new XAttribute("CommandParameter", "{Binding RelativeSource={RelativeSource Mode=TemplatedParent}, Converter={StaticResource OrderLineDeliveryDatesIndexConverter}, ConverterParameter=freeGood}"),
                                                                                                                 new XAttribute("Style", "{StaticResource SunriseTransparentButton}")
                                                                                            )
                                                                                          )
                                                                                      )
                                                                                    ),
                                                                                new XElement(xmlns + "ItemsControl.ItemsPanel",
                                                                                    new XElement(xmlns + "ItemsPanelTemplate",
                                                                                        new XElement(xmlns + "StackPanel",
                                                                                            new XAttribute("Orientation", "Horizontal")
                                                                                        )
                                                                                    )
                                                                                )
                                                                       );
                            }


                            // The items go into the inner grid, the grid goes into the tinted
                            // split layer, and that layer goes into the outer CanManualSplitFree
                            // grid, so each visibility condition wraps the next.
                            gridColumnDefs.Add(itemsControl);

                            split.Add(gridColumnDefs);
                            splitRelatedListField.Add(split);

                            grid.Add(splitRelatedListField);
                            // count moves on once for the whole free-goods cell, matching its
                            // single Auto column definition.
                            count++;
                        }
                        else if (MOrderLine.SpecialDiscountDeliveryFields.Contains(field.GetFieldName()) && MOrder.AreDeliveryDiscountRulesEnabled())
                        {
                            // The converter parameter is "order_line__v.<field>.<currency>". The
                            // currency part is empty when there is no model.
                            string resultConverter = $"Converter = {{StaticResource ValueToViewOnRelatedListEdit}}, " +
                                $"ConverterParameter ={"order_line__v"}.{field.GetFieldName()}.{DataContext?.BaseDataContext?.Model?.CurrencyIsoCode}";

                            // Reached only for special delivery-discount fields while delivery
                            // discount rules are on. Otherwise such a field gets no column in this
                            // part at all.
                            XElement discountColumnDefs = new XElement(xmlns + "ColumnDefinition",
                                                                       new XAttribute("Width", "Auto"));
                            columnDefs.Add(discountColumnDefs);

                            // Uses the same layered background and delivery-date visibility as the
                            // quantity split cell.
                            var splitAmountField = new XElement(xmlns + "Grid",
                            new XAttribute("Grid.Column", count),
                            new XAttribute("Background", "Transparent"),
                            new XAttribute(x + "Name", "SplitField"),
                            new XAttribute("Visibility", "{Binding Parent.DeliveryDates.Count, Converter={StaticResource CountToVisibility}, Mode=OneWay}"),
                            new XElement(xmlns + "Rectangle",
                                            new XAttribute(xmlns + "Fill", "{StaticResource SplitBackGround}"),
                                            new XAttribute(xmlns + "Opacity", "{Binding BackGroundOpacity}")),
                            new XElement(xmlns + "Rectangle",
                                            new XAttribute(xmlns + "Fill", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"))
                            );

                            XElement gridColumnDefs = new XElement(xmlns + "Grid",
                                                                       new XAttribute("VerticalAlignment", "Center"),
                                                                       new XElement(xmlns + "Grid.RowDefinitions",
                                                                               new XElement(xmlns + "RowDefinition",
                                                                                  new XAttribute("Height", DefaultRowHeight)
                                                                               )
                                                                       ),
                                                                        new XElement(xmlns + "Grid.ColumnDefinitions",
                                                                                       new XElement(xmlns + "ColumnDefinition",
                                                                                           new XAttribute("Width", "220")
                                                                                       ),
                                                                                       new XElement(xmlns + "ColumnDefinition",
                                                                                           new XAttribute("Width", "Auto")
                                                                                       )
                                                                       )
                                                                   );

                            // The first part shows the line-level value of the field. The
                            // per-delivery values follow in 220-wide cells.
                            XElement deliveryInfoTextBlock = new XElement(xmlns + "TextBlock",
                                                                            new XAttribute("Text", $"{{Binding Path=OrderLine.{field.GetFieldName()}, {resultConverter}}}"),
                                                                            new XAttribute("Grid.Column", "0"),
                                                                             new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                             new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                                             new XAttribute("MaxWidth", "220"),
                                                                             new XAttribute("HorizontalAlignment", "Right"),
                                                                             new XAttribute("Margin", "15, 0"),
                                                                             new XAttribute("VerticalAlignment", "Center"));

                            // Stays null when the switch finds no per-delivery property. The null
                            // check below then leaves the items column empty, and only the line
                            // value shows.
                            XElement itemsControl = null;

                            // For example, with currency EUR, delivery_net_price__v binds each
                            // item's NetPrice and passes order_line__v.delivery_net_price__v.EUR
                            // to the converter. When the model is missing, the parameter ends in a
                            // bare dot.
                            string detailProperty = string.Empty;
                            // Stays empty for fields whose per-delivery values are not editable,
                            // which keeps their item text black.
                            string colorProperty = string.Empty;
                            // This maps each delivery field to the property on a
                            // SplitDeliveryDiscountDetails item that holds its per-delivery value.
                            // Only the three editable discount fields also get a colour property.
                            // A field not listed here gets no per-delivery cells and shows only
                            // the line total.
                            switch(field.DefnField.Name)
                            {
                                case "delivery_discounted_quantity__v":
                                    detailProperty = "DeliveryQuantity";
                                    break;
                                case "delivery_line_discount__v":
                                    detailProperty = "ProductDiscountUI";
                                    colorProperty = "ShowEditColorProduct";
                                    break;
                                case "delivery_line_discount_rule__v":
                                    detailProperty = "ProductDiscountRule";
                                    break;
                                case "delivery_brand_discount__v":
                                    detailProperty = "BrandDiscountUI";
                                    colorProperty = "ShowEditColorBrand";
                                    break;
                                case "delivery_brand_discount_rule__v":
                                    detailProperty = "BrandDiscountRule";
                                    break;
                                case "delivery_group_discount__v":
                                    detailProperty = "GroupDiscountUI";
                                    colorProperty = "ShowEditColorGroup";
                                    break;
                                case "delivery_group_discount_rule__v":
                                    detailProperty = "GroupDiscountRule";
                                    break;
                                case "total_delivery_discount__v":
                                    detailProperty = "TotalDiscount";
                                    break;
                                case "delivery_net_price__v":
                                    detailProperty = "NetPrice";
                                    break;
                                case "delivery_list_amount__v":
                                    detailProperty = "ListAmount";
                                    break;
                                case "delivery_net_amount__v":
                                    detailProperty = "NetAmount";
                                    break;
                                case "delivery_discount_value__v":
                                    detailProperty = "DiscountAmount";
                                    break;
                                case "delivery_pricing_rules__v":
                                    detailProperty = "AppliedRules";
                                    break;
                            }

                            // Items are generated only when a detail property was found. Each item
                            // is 220 wide, so the Auto column grows by 220 per delivery.
                            if (!string.IsNullOrEmpty(detailProperty))
                            {
                                if (IsFromOrderSigaturePage)
                                {
                                    itemsControl = new XElement(xmlns + "ItemsControl",
                                                                           new XAttribute("Grid.Column", "1"),
                                                                           new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                                                           new XAttribute("ItemsSource", "{Binding Path=SplitDeliveryDiscountDetails}"),
                                                                           new XElement(xmlns + "ItemsControl.ItemTemplate",
                                                                               new XElement(xmlns + "DataTemplate",
                                                                                    new XElement(xmlns + "Grid",
                                                                                                new XAttribute("Width", "220"),
                                                                                                new XElement(xmlns + "TextBlock", new XAttribute("Text", $"{{Binding Path={detailProperty},{resultConverter}}}"),
                                                                                                                new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                                                                new XAttribute("HorizontalAlignment", "Right"),
                                                                                                                new XAttribute("Margin", "15, 0"),
                                                                                                                new XAttribute("VerticalAlignment", "Center")
                                                                                                                )
                                                                                                )
                                                                                          )
                                                                                        ),
                                                                                    new XElement(xmlns + "ItemsControl.ItemsPanel",
                                                                                        new XElement(xmlns + "ItemsPanelTemplate",
                                                                                            new XElement(xmlns + "StackPanel",
                                                                                                new XAttribute("Orientation", "Horizontal")
                                                                                            )
                                                                                        )
                                                                                    )
                                                                           );
                                }
                                else
                                {
                                    // Black is a literal brush name. It is replaced by a binding
                                    // only for the three discount fields that have a colour flag.
                                    string foreColor = "Black";

                                    if (!string.IsNullOrEmpty(colorProperty))
                                    {
                                        // Editable discounts are coloured from the item's
                                        // ShowEditColor* flag. All others stay black.
                                        foreColor = "{Binding Path=" + colorProperty + ", Converter={StaticResource OrderLineDeliveryDiscountForegroundBrushConverter}}";
                                    }

                                    // Each item button passes the field name to
                                    // OrderLineDeliveryDatesIndexConverter as its parameter, the
                                    // same way the quantity and free-goods items pass qty and
                                    // freeGood.
                                    itemsControl = new XElement(xmlns + "ItemsControl",
                                                                       new XAttribute("Grid.Column", "1"),
                                                                       new XAttribute("ItemsSource", "{Binding Path=SplitDeliveryDiscountDetails}"),
                                                                       new XElement(xmlns + "ItemsControl.ItemTemplate",
                                                                           new XElement(xmlns + "DataTemplate",
                                                                                new XElement(xmlns + "Grid",
                                                                                            new XAttribute("Width", "220"),
                                                                                            new XElement(xmlns + "TextBlock", new XAttribute("Text", $"{{Binding Path={detailProperty}, {resultConverter}}}"),
                                                                                                            new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                                                                                            new XAttribute("Foreground", foreColor),
                                                                                                            new XAttribute("HorizontalAlignment", "Right"),
                                                                                                            new XAttribute("Margin", "15, 0"),
                                                                                                            new XAttribute("VerticalAlignment", "Center")
                                                                                                            ),
                                                                                           new XElement(xmlns + "Button", new XAttribute("Command", "{Binding ElementName=itemsCtrl1, Path=DataContext.RLItemSelectedColumnCommand}"),
                                                                                                                new XAttribute("CommandParameter", "{Binding RelativeSource={RelativeSource Mode=TemplatedParent}, Converter={StaticResource OrderLineDeliveryDatesIndexConverter}, ConverterParameter=" + field.DefnField.Name + "}"),
                                                                                                                 new XAttribute("Style", "{StaticResource SunriseTransparentButton}")
                                                                                            )
                                                                                          )
                                                                                      )
                                                                                    ),
                                                                                new XElement(xmlns + "ItemsControl.ItemsPanel",
                                                                                    new XElement(xmlns + "ItemsPanelTemplate",
                                                                                        new XElement(xmlns + "StackPanel",
                                                                                            new XAttribute("Orientation", "Horizontal")
                                                                                        )
                                                                                    )
                                                                                )
                                                                       );
                                }
                            }

                            gridColumnDefs.Add(deliveryInfoTextBlock);
                            // The line value is always added. The per-delivery items are added
                            // only when the switch produced them.
                            if (itemsControl != null)
                            {
                                gridColumnDefs.Add(itemsControl);
                            }

                            splitAmountField.Add(gridColumnDefs);
                            grid.Add(splitAmountField);
                            // count moves on once for this cell, matching its single Auto column
                            // definition.
                            count++;
                        }
                    }
            }

            // Returned as markup. Callers load it with XamlReader, and each load gives a separate
            // template.
            return itemTemplate;
        }

        /// <summary>
        /// This is the left-column band for a bundle separator. It is fixed to _firstColumnWidth
        /// and shows the bundle title.
        /// </summary>
        private XElement BundleFirstColumnSeparatorTemplate()
        {
            // The Width is the integer part of _firstColumnWidth at generation time, as in the
            // section header band, so bundle bands line up with the frozen cells below them.
            XElement section = new XElement(xmlns + "DataTemplate",
                        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                        new XAttribute(XNamespace.Xmlns + "local", local),
                        new XAttribute(XNamespace.Xmlns + "vm", vm),
                        new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                        new XAttribute(XNamespace.Xmlns + "ord", OrderManagementNamespace),
                        new XElement(xmlns + "Border",
                            new XAttribute("Background", "{ThemeResource SubtleFillColorTertiaryBrushSolid}"),
                            new XAttribute("BorderBrush",
                                            "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                            new XAttribute("BorderThickness", "0 0 1 1"),
                            new XElement(xmlns + "Grid",

                                    new XAttribute("Width", (int)_firstColumnWidth),
                                    new XElement(xmlns +"Grid.RowDefinitions",
                                        new XElement(xmlns + "RowDefinition",
                                        new XAttribute("Height", "38")
                                        )
                                    ),
                                    new XElement(xmlns + "TextBlock",
                                        new XAttribute("Foreground", "{StaticResource Black}"),
                                        new XAttribute("FontFamily", "Segoe UI"),
                                        new XAttribute("FontWeight", "SemiBold"),
                                        new XAttribute("FontSize", "{StaticResource Sunrise14}"),
                                        new XAttribute("Margin", "10"),
                                        new XAttribute("Text", "{Binding Title}"),
                                        new XAttribute("VerticalAlignment", VerticalAlignment.Center.ToString()),
                                        new XAttribute("HorizontalAlignment", HorizontalAlignment.Left.ToString())
                                    )
                                )
                       )
                   );

            // The title binds to Title on the bundle separator item. The text is semibold at
            // Sunrise14 with a 10-pixel margin on every side.
            return section;
        }



        /// <summary>
        /// This is the right-hand counterpart of the bundle separator: an empty 38-high band with
        /// only a bottom border.
        /// </summary>
        private XElement BundleSeparatorTemplate()
        {
            // The background and the 38 height match the left bundle band. This half draws only a
            // bottom divider, while the left half also draws a right one.
            XElement section = new XElement(xmlns + "DataTemplate",
                        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                        new XAttribute(XNamespace.Xmlns + "local", local),
                        new XAttribute(XNamespace.Xmlns + "vm", vm),
                        new XAttribute(XNamespace.Xmlns + "conv", ConverterNamespace),
                        new XAttribute(XNamespace.Xmlns + "ord", OrderManagementNamespace),
                        new XElement(xmlns + "Border",
                            new XAttribute("Background", "{ThemeResource SubtleFillColorTertiaryBrushSolid}"),
                            new XAttribute("BorderBrush",
                                            "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                            new XAttribute("BorderThickness", "0 0 0 1"),
                            new XElement(xmlns + "Grid",
                                new XAttribute("Height", "38")
                                )
                       )
                   );

            return section;
        }




        /// <summary>
        /// A configured width always wins. Otherwise, rich text areas get 440 and everything else
        /// gets 220. columnIndex is not used.
        /// </summary>
        protected override int GetColumnWidth(DescribeFieldConfig field, int columnIndex)
        {
            // For example, with the setting notes__v:500, a rich text notes__v gets 500, and
            // without the setting it gets 440. product__v always resolves here, because the
            // constructor stores it.
            if (_columnWidths.ContainsKey(field.GetFieldName()))
            {
                return _columnWidths[field.GetFieldName()];
            }

            if (field.DefnField.Type == DefnFieldType.RichText)
            {
                return 440;
            }
            return STANDARD_COLUMN_WIDTH;
        }

        internal override void Cleanup()
        {
            // The base cleanup runs first, and then this class drops its own references.
            base.Cleanup();
            if (Control != null)
            {
                // Clearing the view's DataContext stops its bindings from reading the order.
                Control.DataContext = null;
            }

            // Resetting the map makes the next build read the edit page again.
            _vmFields = null;

            if (_btnPanel != null)
            {
                // Detaching the handler before dropping the reference stops a button still on
                // screen from calling BtnPanelClick.
                _btnPanel.Click -= BtnPanelClick;
                _btnPanel = null;
            }
        }

        /// <summary>
        /// When an order is being signed, fields on the page's print-blocked list are hidden as
        /// well. The list is matched against the lowercased field name.
        /// </summary>
        protected override bool ToHide(DescribeFieldConfig field)
        {
            // The base rules are checked first, and the signature check can only add hidden
            // fields.
            if (base.ToHide(field))
            {
                return true;
            }
            // For example, with quantity__v on the print-blocked list, a field named Quantity__v
            // is hidden while signing, because the field name is lowercased before the lookup.
            if ((DataContext.BaseDataContext as VMOrder).ForSign)
            {
                // This assumes the describe control is a child-page config. If it is not, the cast
                // yields null and the property access throws.
                if ((DescribeControl as DescribeRelatedListConfigByChildPage).DescribePage is DescribeOrderLinePage describeOrderLinePage && describeOrderLinePage.PrintBlockedFields.Contains(field.DefnField.Name.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The right-hand and left-hand parts each get their own selector, so a section, bundle
        /// separator or line row renders as matching halves in both. Bundle lines reuse the normal
        /// line templates. Each Load still creates a separate template instance.
        /// </summary>
        internal override void buildRelatedListForView()
        {
            // Without a data context, the list keeps its current templates and selectors.
            if (DataContext == null)
                return;

            // ItemTemplate is cleared so that the list picks templates through
            // ItemTemplateSelector, because a set ItemTemplate takes precedence over a selector.
            _rl.ItemTemplate = null;
            // Selector for the scrolling part. Normal and bundle lines both come from
            // LineItemTemplate, sections from SectionTemplate, and bundle separators from
            // BundleSeparatorTemplate.
            AssortmentOrderLineSelector assortmentTemp = new AssortmentOrderLineSelector();

            XElement lineItemTemp = LineItemTemplate();
            assortmentTemp.OrderLineTemplate = (DataTemplate)XamlReader.Load(lineItemTemp.ToString());

            XElement sectionTemp = SectionTemplate();
            assortmentTemp.SectionTemplate = (DataTemplate)XamlReader.Load(sectionTemp.ToString());

            XElement bundleLineTemp = LineItemTemplate();
            assortmentTemp.BundleOrderLineTemplate = (DataTemplate)XamlReader.Load(bundleLineTemp.ToString());

            XElement bundleSeparator = BundleSeparatorTemplate();
            assortmentTemp.BundleSeparatorTemplate = (DataTemplate)XamlReader.Load(bundleSeparator.ToString());

            _rl.ItemTemplateSelector = assortmentTemp;

            // The left part gets its own selector, built from the frozen-column templates whose
            // bands use _firstColumnWidth.
            _rl.LeftColumnTemplate = null;
            AssortmentOrderLineSelector assortmentLineTemp = new AssortmentOrderLineSelector();

            XElement lineItemTempFirstColumn = LineItemFirstColumnTemplate();
            assortmentLineTemp.OrderLineTemplate = (DataTemplate)XamlReader.Load(lineItemTempFirstColumn.ToString());

            XElement sectionHeader = SectionHeaderTemplate();
            assortmentLineTemp.SectionTemplate = (DataTemplate)XamlReader.Load(sectionHeader.ToString());

            XElement bundleLineTempFirstColumn = LineItemFirstColumnTemplate();
            assortmentLineTemp.BundleOrderLineTemplate = (DataTemplate)XamlReader.Load(bundleLineTempFirstColumn.ToString());

            XElement bundleFirstColumnSeparator = BundleFirstColumnSeparatorTemplate();
            assortmentLineTemp.BundleSeparatorTemplate = (DataTemplate)XamlReader.Load(bundleFirstColumnSeparator.ToString());

            _rl.LeftColumnTemplateSelector = assortmentLineTemp;
        }

        /// <summary>
        /// The action column is 55 wide when an assortment is selected, to make room for the
        /// collapse button, and 40 otherwise. It is null while signing, so neither the header nor
        /// the templates add an action column.
        /// </summary>
        internal override void InitActionColumnWidth()
        {
            // Signing is checked first. Any other order gets an action column of one of two
            // widths.
            if ((DataContext.BaseDataContext as VMOrder).ForSign)
            {
                ActionColWidth = null;
                return;
            }
            var order = DataContext.BaseDataContext as VMOrder;
            // A null assortment and AssortmentNone both count as no assortment and give the
            // 40-wide column.
            if (order.SelectedAssortment is not null && order.SelectedAssortment != OrderAssortment.AssortmentNone)
            {
                ActionColWidth = new GridLength(55);
            }
            else
            {
                ActionColWidth = new GridLength(40);
            }
        }

        /// <summary>
        /// With fixed kit components, the quantity column shows the display quantity outside
        /// signing.
        /// </summary>
        protected override string GetBinding(DescribeFieldConfig field)
        {
            // For example, with fixed kit components on and an order that is not being signed,
            // quantity__v cells show DisplayQuantity formatted with the order_line__v.quantity__v
            // parameter. Every other case uses the base binding.
            if (TortenexSettings.KitComponentsFixed && field.DefnField.Name == "quantity__v" && !(DataContext.BaseDataContext as VMOrder).ForSign)
            {
                return "{Binding Path=OrderLine.DisplayQuantity, Converter={StaticResource ValueToViewOnRelatedListEdit}, ConverterParameter=order_line__v.quantity__v}";
            }
            return base.GetBinding(field);
        }

        /// <summary>
        /// Both values reflect the last SetupHeader call and are zero before the first one.
        /// </summary>
        public override double FirstColumnWidth => _firstColumnWidth;
        public override double RestColumnsWidth => _restColumnWidth;

        /// <summary>
        /// This builds the two header halves. The left half holds the action column and the first
        /// visible field. The right half holds the remaining columns plus one Auto column for each
        /// split block. The order here must follow LineItemTemplate exactly, so that header column
        /// N sits above cell column N.
        /// </summary>
        public override void SetupHeader()
        {
            // topContentBorder frames the scrolling part's header and topLeftBorder the frozen
            // column's header. Both come from getHeaderBorder.
            Border topContentBorder = getHeaderBorder();
            Border topLeftBorder = getHeaderBorder();

            Grid topContentSection = new Grid();
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            topContentSection.RowDefinitions.Add(rd);
            // One Auto row, so the header height follows the tallest header content.
            topContentSection.Name = "HeaderSection";

            // The left grid has no row definitions, so it has one implicit row that all left
            // headers share.
            Grid topLeftSection = new Grid();

            // Computed over all fields, hidden ones included, exactly as in LineItemTemplate, so
            // both sides decide the free-goods split cell alike.
            bool hasFreeGoods = DescribeControl.PageFields.Any(x => x.DefnField.Name == "free_goods__v");

            // The branch below reads ActionColWidth directly. It expects a definition to come back
            // only when ActionColWidth has a value, as InitActionColumnWidth sets it.
            var bicColumnDef = GetActionColumnDefinition();
            // _firstColumnWidth is the action width plus the first field's width, for example 40 +
            // 351 = 391. The left-column templates use it for section and bundle bands.
            _firstColumnWidth = 0;
            _restColumnWidth = 0;

            // initialize all columns
            if (bicColumnDef != null)
            {
                // Starts from the action width, 40 or 55.
                _firstColumnWidth = ActionColWidth.Value.Value;
                topLeftSection.ColumnDefinitions.Add(bicColumnDef);

                // A blank cell in column 0 gives the action column the header background and the
                // bottom divider behind the buttons.
                var bicHeader = new Grid()
                { Background = Application.Current.Resources["SystemControlBackgroundAltHighBrush"] as SolidColorBrush, BorderThickness = new Thickness(0, 0, 0, 1), BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush };
                Grid.SetColumn(bicHeader, 0);
                topLeftSection.Children.Add(bicHeader);

                // The old button's handler is removed before a new button replaces it, so repeated
                // SetupHeader calls do not leave stale handlers.
                if (_btnPanel != null)
                {
                    _btnPanel.Click -= BtnPanelClick;
                }

                // AreLinesExpanded true shows the expand_arrows glyph, and false shows the
                // collapse_arrows glyph.
                VEView.Converter.BooleanToStringConverter converter = new VEView.Converter.BooleanToStringConverter()
                {
                    TrueValue = FontIconGlyphLookup.LookupGlyph(FontIconType.expand_arrows),
                    FalseValue = FontIconGlyphLookup.LookupGlyph(FontIconType.collapse_arrows)
                };

                Bind dataBinding = new Bind() { Path = new PropertyPath("AreLinesExpanded"), Converter = converter };

                // The order is set as the button's own DataContext, so AreLinesExpanded resolves
                // without relying on inheritance from the header tree.
                var order = DataContext.BaseDataContext as VMOrder;
                _btnPanel = new DSButton()
                {
                    DSButtonStyle = DSButtonStyle.Borderless,
                    DSButtonType = DSButtonType.IconOnly,
                    VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(0, 5, 0, 5),
                    FontIconSize = 18,
                    Name = "btnFilter",
                    DataContext = order
                };

                _btnPanel.SetBinding(DSButton.FontIconGlyphProperty, dataBinding);

                topLeftSection.Children.Add(_btnPanel);
                _btnPanel.Click += BtnPanelClick;

                // The assortment button shares column 0 with the filter button. The filter button
                // is aligned left and the assortment button right.
                if (order.SelectedAssortment is not null && order.SelectedAssortment != OrderAssortment.AssortmentNone)
                {
                    var assortmentBtn = BuildAssortmentButton();

                    Grid.SetColumn(assortmentBtn, 0);
                    topLeftSection.Children.Add(assortmentBtn);
                }

            }

            // Starts at the number of left columns, 1 with an action column and 0 without, so the
            // first field's header lands beside the action column.
            var currentColumnIndex = topLeftSection.ColumnDefinitions.Count;
                // Header buttons are rebuilt on every call. Clearing the list keeps sort
                // indicators from being set on discarded headers.
                _columnHeaderButtons.Clear();

            // The default sort column has an empty field name, so the first click on any header
            // sorts ascending.
            CurrentSortColumn = GetDefaultSortColumn();

            var isFirstColumn = true;
            foreach (DescribeFieldConfig field in DescribeControl.PageFields)
            {
                if (ToHide(field))
                {
                    continue;
                }
                ColumnDefinition topContentColumnDef = new ColumnDefinition();
                // The width comes from GetColumnWidth, the same call the row templates make for
                // this field.
                topContentColumnDef.Width = new GridLength(GetColumnWidth(field, currentColumnIndex));

                if (isFirstColumn)
                {
                    // The left grid column is one pixel wider than the field width, while
                    // _firstColumnWidth keeps the unpadded value.
                    _firstColumnWidth += topContentColumnDef.Width.Value;
                    // For example, with an action width of 55 and a product__v width of 300,
                    // _firstColumnWidth becomes 355 and the left header column is 301 wide.
                    topContentColumnDef.Width = new GridLength(topContentColumnDef.Width.Value + 1);
                    topLeftSection.ColumnDefinitions.Add(topContentColumnDef);
                }
                else
                {
                    topContentSection.ColumnDefinitions.Add(topContentColumnDef);
                    // Added before a special delivery-discount field switches this definition to
                    // Auto, so its computed width is still counted.
                    _restColumnWidth += topContentColumnDef.Width.Value;
                }

                // Every header gets columnHeader_Click, which sorts by the parameter stored on the
                // header below. Wrap is false, so header labels stay on one line.
                TortenexSunriseHeader columnHeader = new TortenexSunriseHeader() { Wrap=false, HeaderClick = new RoutedEventHandler(columnHeader_Click) };
                _columnHeaderButtons.Add(columnHeader);

                bool isFieldNameColumn = false;
                // The product header's text is bound to the order's LinesLabel instead of the
                // field label. Its DataContext is set to the order for that binding.
                if (field.GetFieldName() == "product__v")
                {
                    var columnBinding = new Bind() { Path = new PropertyPath("LinesLabel") } ;
                    columnHeader.SetBinding(TortenexSunriseHeader.HeaderProperty, columnBinding);
                    columnHeader.DataContext = DataContext.BaseDataContext as VMOrder;
                    if (!IsFromOrderSigaturePage)
                    {
                        isFieldNameColumn = true;
                    }
                }
                else
                {
                    columnHeader.Header = field.GetColumnHeaderLabel();
                }

                DefnField defnField = field.DefnField;
                // Numeric fields get right-aligned headers, which matches the right-aligned number
                // cells from CreateElement.
                columnHeader.HeaderHorizontalContentAlignment = defnField.IsNumberFieldType ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                columnHeader.HeaderName = field.DefnField.Name;
                // Reference fields carry their relationship name in the sort parameter, and other
                // fields sort by field name alone.
                if (!string.IsNullOrEmpty(defnField.ReferenceTo) && defnField.RelationshipOutboundName != null)
                {
                    columnHeader.HeaderCommandParameter = new RelatedlistSortCmdParam(defnField.Name, DescribeControl.ObjectName, DescribeControl.Name, defnField.RelationshipOutboundName);
                }
                else
                {
                    columnHeader.HeaderCommandParameter = new RelatedlistSortCmdParam(defnField.Name, DescribeControl.ObjectName, DescribeControl.Name);
                }

                if (isFirstColumn)
                {
                    // The first visible field's header goes into the left grid, in the column
                    // after the action column.
                    topLeftSection.Children.Add(columnHeader);
                    Grid.SetRow(columnHeader, 0);
                    Grid.SetColumn(columnHeader, currentColumnIndex);
                    isFirstColumn = false;
                    if (isFieldNameColumn)
                    {
                        // When product__v is the first field off the signature page, the filter
                        // panel shares its left header cell.
                        AddFilterPanel(topLeftSection, currentColumnIndex, columnHeader);
                    }
                    // The remaining headers go into the right-hand grid, so column indexing
                    // restarts at 0.
                    currentColumnIndex = 0;
                }
                else if (MOrderLine.SpecialDiscountDeliveryFields.Contains(field.GetFieldName()))
                {
                    // Special delivery-discount headers sit inside a 220-wide bordered grid that
                    // hides when there are no delivery dates.
                    Grid grid = new Grid()
                    {
                        BorderThickness = new Thickness(0, 0, 1, 1),
                        BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush,
                        Width = 220,
                    };

                    // The column definition becomes Auto, so the column collapses when the
                    // 220-wide grid is hidden.
                    topContentColumnDef.Width = GridLength.Auto;

                    topContentSection.Children.Add(grid);
                    Grid.SetRow(grid, 0);
                    Grid.SetColumn(grid, currentColumnIndex);
                    // This path starts at BaseDataContext, unlike the split headers below, which
                    // set the order as their own DataContext and bind DeliveryDates.Count
                    // directly.
                    Bind visibilityBinding = new Bind() { Path = new PropertyPath("BaseDataContext.DeliveryDates.Count"), Converter = new CountToVisibility() };
                    grid.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

                    grid.Children.Add(columnHeader);
                    if (isFieldNameColumn)
                    {
                        AddFilterPanel(grid, 0, columnHeader);
                    }

                    // Moves on by one, matching the single column definition added above for this
                    // header.
                    currentColumnIndex++;
                }
                else
                {
                    // Ordinary headers go into the right grid at the next column index.
                    topContentSection.Children.Add(columnHeader);
                    Grid.SetRow(columnHeader, 0);
                    Grid.SetColumn(columnHeader, currentColumnIndex);
                    if (isFieldNameColumn)
                    {
                        AddFilterPanel(topLeftSection, currentColumnIndex, columnHeader);
                    }
                    currentColumnIndex++;
                }

                // The quantity split header adds one Auto column. It holds the delivery-quantity
                // label (220), "Remaining" (220), and one 220-wide header per delivery date. This
                // matches the quantity split cell in LineItemTemplate.
                if (field.GetFieldName() == "quantity__v" && MOrder.NewSplitModeEnabled())
                {
                    var splitQuantityColumnDef = new ColumnDefinition();
                    splitQuantityColumnDef.Width = GridLength.Auto;
                    // The extra Auto column follows the quantity__v column. This is the same place
                    // the quantity split cell takes in LineItemTemplate, including the case where
                    // quantity__v is the first field and the split column is index 0 on the right.
                    topContentSection.ColumnDefinitions.Add(splitQuantityColumnDef);

                    var headerGrid = new Border();
                    headerGrid.Background = Application.Current.Resources["SystemControlBackgroundAltHighBrush"] as SolidColorBrush;
                    // The order is this header's DataContext, so DeliveryDates resolves against
                    // it.
                    headerGrid.DataContext = DataContext.BaseDataContext;

                    Bind binding = new Bind();
                    binding.Path = new PropertyPath("DeliveryDates.Count");
                    binding.Converter = new CountToVisibility();
                    // The whole quantity split header hides when the order has no delivery dates,
                    // the same condition the matching cells use.
                    headerGrid.SetBinding(UIElement.VisibilityProperty, binding);

                    var splitQuantityHeaderGrid = new Grid();
                    splitQuantityHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(220) });
                    splitQuantityHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(220) });
                    splitQuantityHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    headerGrid.Child = splitQuantityHeaderGrid;

                    var deliveryDateBorder = new Grid()
                    {
                        BorderThickness = new Thickness(0, 0, 1, 1),
                        BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush,
                    };

                    TextBlock deliverText = new TextBlock();
                    deliverText.Style = Application.Current.Resources["SunriseTableColumnHeaderTextNoWrapStyle"] as Style;
                    // This assumes the metadata provider returns a definition for
                    // delivery_quantity__v. A null result would throw on reading Label.
                    DefnField deliveryQunatityField = _metadataProvider.GetFieldDefn("order_line__v", "delivery_quantity__v", true);
                    // The first part's text is the label from the field definition, not a catalog
                    // message.
                    deliverText.Text = deliveryQunatityField.Label;
                    deliverText.Padding = new Thickness(15, 0, 15, 0);
                    deliverText.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Right;
                    deliverText.VerticalAlignment = VerticalAlignment.Center;
                    deliverText.MaxWidth = 220;
                    deliveryDateBorder.Children.Add(deliverText);

                    Grid.SetColumn(deliveryDateBorder, 0);
                    splitQuantityHeaderGrid.Children.Add(deliveryDateBorder);

                    var remainingBorder = new Grid()
                    {
                        BorderThickness = new Thickness(0, 0, 1, 1),
                        BorderBrush = Application.Current.Resources["DividerStrokeColorDefaultSolid"] as SolidColorBrush,
                    };

                    TextBlock remainingText = new TextBlock();
                    remainingText.Style = Application.Current.Resources["SunriseTableColumnHeaderTextNoWrapStyle"] as Style;
                    remainingText.Padding = new Thickness(15, 0, 15, 0);
                    // Remaining comes from the message catalog, with an English fallback.
                    remainingText.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_REMAINING, MessageCatalogConstants.MSG_CAT_COMMON, "Remaining");
                    remainingText.MaxWidth = 220;
                    remainingText.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Right;
                    remainingText.VerticalAlignment = VerticalAlignment.Center;
                    remainingBorder.Children.Add(remainingText);

                    Grid.SetColumn(remainingBorder, 1);
                    splitQuantityHeaderGrid.Children.Add(remainingBorder);

                    // split schedule columns.
                    var deliverySplitBinding = new ItemsControl(); // add itemsource split dates
                    Bind datesBinding = new Bind();
                    datesBinding.Path = new PropertyPath("DeliveryDates");
                    deliverySplitBinding.SetBinding(ItemsControl.ItemsSourceProperty, datesBinding);
                    // The headers per date show each delivery date's DateText and SecondaryText,
                    // with the flyout button enabled.
                    deliverySplitBinding.ItemTemplate = GetOrderHeaderDataTemplate("DateText", "SecondaryText", true);

                    // A horizontal StackPanel lays the date headers side by side, 220 wide each,
                    // matching the 220-wide item cells in the rows.
                    ItemsPanelTemplate deliveryDateSplit = XamlReader.Load(new XElement(xmlns + "ItemsPanelTemplate",
                                                                        new XElement(xmlns + "StackPanel",
                                                                            new XAttribute("Orientation", "Horizontal")
                                                                        )
                                                                    ).ToString()) as ItemsPanelTemplate;

                    deliverySplitBinding.ItemsPanel = deliveryDateSplit;

                    Grid.SetColumn(deliverySplitBinding, 2);
                    splitQuantityHeaderGrid.Children.Add(deliverySplitBinding);

                    // Placed in the Auto column added above, and then the index moves on.
                    Grid.SetColumn(headerGrid, currentColumnIndex);
                    topContentSection.Children.Add(headerGrid);

                    currentColumnIndex++;
                }
                else if (!hasFreeGoods && field.GetFieldName() == "free_goods_rule__v" || field.GetFieldName() == "free_goods__v")
                {

                    var freeGoodsBorderColumnDef = new ColumnDefinition();
                    freeGoodsBorderColumnDef.Width = GridLength.Auto;
                    // One Auto column for the free-goods header, under the same free_goods__v and
                    // free_goods_rule__v rule as the row cells.
                    topContentSection.ColumnDefinitions.Add(freeGoodsBorderColumnDef);

                    var headerGrid = new Grid();
                    headerGrid.DataContext = DataContext.BaseDataContext;

                    Bind fgVisibilityBinding = new Bind();
                    fgVisibilityBinding.Path = new PropertyPath("IsSplitManualFreeGoodsEnabled");
                    // IsSplitManualFreeGoodsEnabled is read from the order, while the row cells
                    // use each line's own CanManualSplitFree.
                    fgVisibilityBinding.Converter = new VEView.Converter.BooleanToVisibilityConverter();
                    // The outer grid hides the free-goods header when manual free-goods splitting
                    // is off. The border inside it hides it when there are no delivery dates.
                    headerGrid.SetBinding(UIElement.VisibilityProperty, fgVisibilityBinding);

                    var headerBorder = new Border();
                    headerBorder.Background = Application.Current.Resources["SystemControlBackgroundAltHighBrush"] as SolidColorBrush;

                    Bind binding = new Bind();
                    binding.Path = new PropertyPath("DeliveryDates.Count");
                    binding.Converter = new CountToVisibility();
                    headerBorder.SetBinding(UIElement.VisibilityProperty, binding);

                    var splitQuantityHeaderGrid = new Grid();
                    // A single Auto column holds only the date headers. There are no total or
                    // Remaining headers here.
                    splitQuantityHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });


                    headerBorder.Child = splitQuantityHeaderGrid;

                    // split schedule columns.
                    var deliverySplitBinding = new ItemsControl(); // add itemsource split dates
                    Bind datesBinding = new Bind();
                    datesBinding.Path = new PropertyPath("DeliveryDates");
                    deliverySplitBinding.SetBinding(ItemsControl.ItemsSourceProperty, datesBinding);
                    deliverySplitBinding.ItemTemplate = GetOrderHeaderDataTemplate("DateText", "SecondaryText", true);

                    ItemsPanelTemplate deliveryDateSplit = XamlReader.Load(new XElement(xmlns + "ItemsPanelTemplate",
                                                                        new XElement(xmlns + "StackPanel",
                                                                            new XAttribute("Orientation", "Horizontal")
                                                                        )
                                                                    ).ToString()) as ItemsPanelTemplate;

                    deliverySplitBinding.ItemsPanel = deliveryDateSplit;

                    Grid.SetColumn(deliverySplitBinding, 0);
                    splitQuantityHeaderGrid.Children.Add(deliverySplitBinding);

                    headerGrid.Children.Add(headerBorder);
                    Grid.SetColumn(headerGrid, currentColumnIndex);
                    topContentSection.Children.Add(headerGrid);

                    currentColumnIndex++;
                }

                else if (MOrderLine.DiscountDeliveryFieldsWithChildNodes.Contains(field.GetFieldName()) && MOrder.AreDeliveryDiscountRulesEnabled())
                {
                    // For discount fields with child nodes, while delivery discount rules are on,
                    // another Auto column follows the field's own header column.
                    var freeGoodsBorderColumnDef = new ColumnDefinition();
                    freeGoodsBorderColumnDef.Width = GridLength.Auto;
                    topContentSection.ColumnDefinitions.Add(freeGoodsBorderColumnDef);

                    var headerGrid = new Border();
                    headerGrid.Background = Application.Current.Resources["SystemControlBackgroundAltHighBrush"] as SolidColorBrush;
                    headerGrid.DataContext = DataContext.BaseDataContext;

                    Bind binding = new Bind();
                    binding.Path = new PropertyPath("DeliveryDates.Count");
                    binding.Converter = new CountToVisibility();
                    headerGrid.SetBinding(UIElement.VisibilityProperty, binding);

                    var splitQuantityHeaderGrid = new Grid();
                    splitQuantityHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                    headerGrid.Child = splitQuantityHeaderGrid;

                    // LabelText is the fallback when the switch below matches no field name.
                    string labelFieldName = "LabelText";
                    // Each header cell shows the delivery date and a per-field label property of
                    // the delivery item. A field not listed falls back to LabelText.
                    switch(field.DefnField.Name)
                    {
                        case "delivery_discounted_quantity__v":
                            labelFieldName = "DeliveryQuantityLabel";
                            break;
                        case "delivery_line_discount__v":
                            labelFieldName = "ProductDiscountLabel";
                            break;
                        case "delivery_line_discount_rule__v":
                            labelFieldName = "ProductDiscountRuleLabel";
                            break;
                        case "delivery_brand_discount__v":
                            labelFieldName = "BrandDiscountLabel";
                            break;
                        case "delivery_brand_discount_rule__v":
                            labelFieldName = "BrandDiscountRuleLabel";
                            break;
                        case "delivery_group_discount__v":
                            labelFieldName = "GroupDiscountLabel";
                            break;
                        case "delivery_group_discount_rule__v":
                            labelFieldName = "GroupDiscountRuleLabel";
                            break;
                        case "total_delivery_discount__v":
                            labelFieldName = "TotalDiscountLabel";
                            break;
                        case "delivery_net_price__v":
                            labelFieldName = "NetPriceLabel";
                            break;
                        case "delivery_list_amount__v":
                            labelFieldName = "ListAmountLabel";
                            break;
                        case "delivery_net_amount__v":
                            labelFieldName = "NetAmountLabel";
                            break;
                        case "delivery_discount_value__v":
                            labelFieldName = "DiscountValueLabel";
                            break;
                        case "delivery_pricing_rules__v":
                            labelFieldName = "DeliveryPricingRulesLabel";
                            break;
                    }
                    // split schedule discount columns.
                    var deliverySplitBinding = new ItemsControl();

                    Bind datesBinding = new Bind();
                    datesBinding.Path = new PropertyPath("DeliveryDates");
                    deliverySplitBinding.SetBinding(ItemsControl.ItemsSourceProperty, datesBinding);
                    // Shows DateString and the label property for each field. No flyout button is
                    // added for discount headers.
                    deliverySplitBinding.ItemTemplate = GetOrderHeaderDataTemplate("DateString", labelFieldName, false);

                    ItemsPanelTemplate deliveryDateSplit = XamlReader.Load(new XElement(xmlns + "ItemsPanelTemplate",
                                                                        new XElement(xmlns + "StackPanel",
                                                                            new XAttribute("Orientation", "Horizontal")
                                                                        )
                                                                    ).ToString()) as ItemsPanelTemplate;

                    deliverySplitBinding.ItemsPanel = deliveryDateSplit;

                    Grid.SetColumn(deliverySplitBinding, 0);
                    splitQuantityHeaderGrid.Children.Add(deliverySplitBinding);

                    Grid.SetColumn(headerGrid, currentColumnIndex);
                    topContentSection.Children.Add(headerGrid);

                    currentColumnIndex++;
                }
            }

            topContentBorder.Child = topContentSection;
            // The two halves are attached only after all columns exist.
            topLeftBorder.Child = topLeftSection;

            // Both header halves share a height group, so they keep the same height when one side
            // wraps taller.
            HeightSynchronizeHelper.SetGroup(topContentSection, HeaderGroupName);
            HeightSynchronizeHelper.SetGroup(topLeftSection, HeaderGroupName);

            // The left half is assigned to TopLeftContent and the scrolling half to TopContent,
            // mirroring the split between LeftColumnTemplateSelector and ItemTemplateSelector.
            _rl.TopContent = topContentBorder;
            _rl.TopLeftContent = topLeftBorder;
        }

        /// <summary>
        /// Does nothing when Control is not a ViewOrderLine.
        /// </summary>
        private void BtnPanelClick(object sender, RoutedEventArgs e)
        {
            (Control as ViewOrderLine)?.HandleFilterButtonClicked();
        }

        /// <summary>
        /// Clicking the current sort column flips its direction. Clicking another column sorts it
        /// ascending. The clicked header shows the arrow for its direction and all other headers
        /// clear theirs.
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The click comes from the button inside the header, so the header is its parent. Any
            // other sender is ignored.
            var columnHeader = (button.Parent as TortenexSunriseHeader);
            if (columnHeader == null)
            {
                return;
            }

            // The parameter set in SetupHeader identifies the column by field name, and by
            // relationship name for reference fields.
            var param = columnHeader.HeaderCommandParameter as RelatedlistSortCmdParam;
            // For example, clicking quantity__v twice sorts ascending and then descending, and
            // clicking product__v next sorts it ascending.
            if (CurrentSortColumn.SortFieldName == param.SortFieldName)
            {
                CurrentSortColumn.Ascending = !CurrentSortColumn.Ascending;
            }
            else
            {
                CurrentSortColumn.Ascending = true;
                CurrentSortColumn.RefFieldName = param.RefFieldName;
                CurrentSortColumn.SortFieldName = param.SortFieldName;
                CurrentSortColumn.ColumnHeaderlabel = param.ColumnHeaderlabel;
            }

            // The arrows are updated on every header of the current build before the sort starts.
            foreach (var column in _columnHeaderButtons)
            {
                if (column == columnHeader)
                {
                    if (CurrentSortColumn.Ascending)
                    {
                        column.ShowSortUp = true;
                        column.ShowSortDown = false;
                    }
                    else
                    {
                        column.ShowSortUp = false;
                        column.ShowSortDown = true;
                    }
                }
                else
                {
                    column.ShowSortUp = false;
                    column.ShowSortDown = false;
                }
            }

            // The sort runs after the arrows change, so the headers already show the new direction
            // when the lines are regrouped.
            Sort(CurrentSortColumn);
        }

        /// <summary>
        /// Sorting only stores the parameter on the order and rebuilds the display lines. Without
        /// an order, nothing happens.
        /// </summary>
        internal override void Sort(RelatedlistSortCmdParam param)
        {
            var order= this.DataContext?.BaseDataContext as VMOrder;
            if(order is not null)
            {
                // The parameter is stored on the order before rebinding, because BindItemsSource
                // regroups the lines by the order's current sort parameter.
                order.RelatedlistSortCmdParam = param;
                BindItemsSource();
            }
        }

        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            // A null result from the base is returned unchanged, and any other defaults are kept
            // except the field name.
            var defaultSortCol = base.GetDefaultSortColumn();
            if (defaultSortCol is not null)
            {
                defaultSortCol.SortFieldName = string.Empty;
            }

            return defaultSortCol;
        }

        /// <summary>
        /// This button toggles collapsing all assortment sections. It shows two stacked carets that
        /// point inward when IsCollapsed is true and outward otherwise. It is visible only when the
        /// assortment allows collapsing all.
        /// </summary>
        private Button BuildAssortmentButton()
        {
            var order = this.DataContext.BaseDataContext as VMOrder;
            GetActionColumnDefinition();

            // The button shows only the caret icons, with no padding, border or background. Its
            // DataContext is the order, so the bindings below start from VMAssortment on it.
            var actionButton = new Button();
            actionButton.Padding = new Thickness(0);
            actionButton.HorizontalAlignment = HorizontalAlignment.Right;
            actionButton.DataContext = order;
            actionButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            actionButton.Margin = new Thickness(0,0,0,0);
            actionButton.Padding = new Thickness(0);
            actionButton.BorderThickness = new Thickness(0);
            actionButton.Background = new SolidColorBrush(Colors.Transparent);
            actionButton.Style = Application.Current.Resources["NoVisualStateButton"] as Style;

            // Clicking runs the assortment view model's ToggleCollapseAllCommand.
            Bind dataBinding = new Bind() { Path = new PropertyPath("VMAssortment.ToggleCollapseAllCommand") };
            actionButton.SetBinding(Button.CommandProperty, dataBinding);

            Bind visibilityBinding = new Bind() { Path = new PropertyPath("VMAssortment.ShowCollapseAll"), Converter = new VEView.Converter.BooleanToVisibilityConverter() };
            actionButton.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            var buttonCanvas = new Canvas()
            {
                Width = 36,
                Height = 36,
            };
            // The 36x36 canvas is scaled down to 20x20 by the Viewbox. Carets are placed at top 0
            // and top 14 inside the canvas.
            var flyoutIconWrapper = new Viewbox
            {
                Width = 20,
                Height = 20,
                Child = buttonCanvas
            };
            actionButton.Content = flyoutIconWrapper;

            var arrowUpCanvas = new Canvas()
            {
                Width = 36,
                Height = 36,
            };
            buttonCanvas.Children.Add(arrowUpCanvas);

            // While IsCollapsed is true, this canvas shows caret_up at top 0 above caret_down at
            // top 14.
            Bind arrowUpVisibility = new Bind() { Path = new PropertyPath("VMAssortment.IsCollapsed"), Converter = new VEView.Converter.BooleanToVisibilityConverter() };
            arrowUpCanvas.SetBinding(UIElement.VisibilityProperty, arrowUpVisibility);

            var arrowUpIcon = new FontIcon()
            {
                Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.caret_up),
                FontWeight = FontWeights.SemiBold
            };
            var expandCaretDown = new FontIcon()
            {
                Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.caret_down),
                FontWeight = FontWeights.SemiBold
            };
            arrowUpCanvas.Children.Add(arrowUpIcon);
            arrowUpCanvas.Children.Add(expandCaretDown);
            Canvas.SetTop(arrowUpIcon, 0);
            Canvas.SetLeft(arrowUpIcon, 8);
            Canvas.SetTop(expandCaretDown, 14);
            Canvas.SetLeft(expandCaretDown, 8);

            //down arrow
            var arrowDownCanvas = new Canvas()
            {
                Width = 36,
                Height = 36,
            };
            // The other canvas shows while IsCollapsed is false, with caret_down at top 0 above
            // caret_up at top 14. Both canvases fill the same 36x36 area of buttonCanvas.
            Bind arrowDownVisibility = new Bind() { Path = new PropertyPath("VMAssortment.IsCollapsed"), Converter = new VEView.Converter.BooleanToCollapsedConverter() };
            arrowDownCanvas.SetBinding(UIElement.VisibilityProperty, arrowDownVisibility);
            buttonCanvas.Children.Add(arrowDownCanvas);

            var arrowDownIcon = new FontIcon()
            {
                Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.caret_down),
                FontWeight = FontWeights.SemiBold,
            };


            var arrowUpIcon2 = new FontIcon()
            {
                Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.caret_up),
                FontWeight = FontWeights.SemiBold
            };

            arrowDownCanvas.Children.Add(arrowDownIcon);
            arrowDownCanvas.Children.Add(arrowUpIcon2);
            Canvas.SetTop(arrowDownIcon, 0);
            Canvas.SetLeft(arrowDownIcon, 8);
            Canvas.SetTop(arrowUpIcon2, 14);
            Canvas.SetLeft(arrowUpIcon2, 8);

            return actionButton;
        }

        /// <summary>
        /// This overlays a filter icon at the right of the header cell, with a green marker while a
        /// product filter is active. The header's right margin grows by 24 so its label does not
        /// run under the icon.
        /// </summary>
        private void AddFilterPanel(Grid topLeftSection, int columnIndex, TortenexSunriseHeader sunriseHeader)
        {
            // The order is the panel's DataContext, so HasProductFilter resolves against it.
            var order = this.DataContext.BaseDataContext as VMOrder;
            var headerContent = new Grid();
            headerContent.Name = "PanelGrid";
            headerContent.DataContext = order;

            // Aligned right with a 4-pixel right margin, so the icon sits at the right edge of the
            // header cell.
            Grid panelGrid = new Grid() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };

            var panelImage = new DSIcon()
            {
                Height = 16,
                Width = 16,
                Margin = new Thickness(8),
                DSIconType = DSIconType.Filter,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The marker is a 16-pixel image pinned to the bottom right of the same grid as the
            // filter icon, overlapping its corner.
            var filterIn = new Microsoft.UI.Xaml.Controls.Image()
            {
                Height = 16,
                Width = 16,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom
            };

            // The binding has no path, so the converter receives the order as its value and the
            // asset path as its parameter.
            Bind binding = new Bind()
            {
                Converter = new CachedSVGImageConverter(),
                ConverterParameter = "ms-appx:///CRMDesktopResources/Assets/crm-win-icon-generic-green.svg"
            };

            Bind visibilityBinding = new Bind()
            {
                Path = new PropertyPath("HasProductFilter"),
                Converter = new VEView.Converter.BooleanToVisibilityConverter()
            };

            filterIn.SetBinding(Microsoft.UI.Xaml.Controls.Image.SourceProperty, binding);
            filterIn.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            panelGrid.Children.Add(panelImage);
            panelGrid.Children.Add(filterIn);

            headerContent.Children.Add(panelGrid);

            // Added to the grid passed in, at the given column of row 0.
            topLeftSection.Children.Add(headerContent);

            Grid.SetRow(headerContent, 0);
            Grid.SetColumn(headerContent, columnIndex);

            var headerMargin = sunriseHeader.HeaderMargin;
            // For example, a header right margin of 10 becomes 34.
            sunriseHeader.HeaderMargin = new Thickness(headerMargin.Left, headerMargin.Top, headerMargin.Right + 24, headerMargin.Bottom);
        }

        /// <summary>
        /// This is the per-delivery header cell. Its width of 220 matches the 220-wide split cells
        /// in the row templates. The primary and secondary labels are bound by name to properties
        /// of each delivery item. When requested, a "more" button opens a flyout that shows the
        /// primary label in full.
        /// </summary>
        private DataTemplate GetOrderHeaderDataTemplate(string labelFieldName = "DateText", string secondaryLabelName = "SecondaryText", bool showMoreLineButton = true)
        {

            // Each header cell per date is 220 wide with right and bottom dividers. The text takes
            // the star column and the optional button the Auto column.
            XElement grid = new XElement(xmlns + "Grid",
                new XAttribute("Width", "220"),
                new XAttribute("BorderThickness", "0,0,1,1"),
                new XAttribute("BorderBrush",
                    "{ThemeResource  DividerStrokeColorDefaultSolid}"),
                new XElement(xmlns + "Grid.ColumnDefinitions",
                       new XElement(xmlns + "ColumnDefinition",
                            new XAttribute("Width", "*")
                        ),
                        new XElement(xmlns + "ColumnDefinition",
                            new XAttribute("Width", "Auto")
                        )

                  )
            );

            // date field.
            XElement グリッド = new XElement(xmlns + "Grid",
                new XAttribute("HorizontalAlignment", "Right"),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("Padding", "16 0"),

                new XElement(xmlns + "Grid.RowDefinitions",
                    new XElement(xmlns + "RowDefinition", new XAttribute("Height", "Auto")),
                    new XElement(xmlns + "RowDefinition", new XAttribute("Height", "Auto"))
                )
            );

            // labelFieldName names the property read from each delivery item, such as DateText or
            // DateString.
            XElement dateText = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding Path=" + labelFieldName + "}"),
                new XAttribute("Grid.Row", "0"),
                new XAttribute("Style", "{StaticResource SunriseTableColumnHeaderTextNoWrapStyle}"),
                new XAttribute("HorizontalAlignment", "Right"),
                new XAttribute("TextAlignment", "Right"),
                new XAttribute("VerticalAlignment", "Top"));

            // secondaryLabelName names the property shown on the second line, such as
            // SecondaryText or one of the discount label properties.
            string textString = "{Binding Path=" + secondaryLabelName + "}";

            XElement secondText = new XElement(xmlns + "TextBlock", new XAttribute("Text", textString),
                  new XAttribute("Grid.Row", "1"),
                new XAttribute("Style", "{StaticResource SunriseTableColumnHeaderSecondTextNoWrapStyle}"),
                new XAttribute("HorizontalAlignment", "Right"),
                new XAttribute("TextAlignment", "Right"),
                new XAttribute("VerticalAlignment", "Top"));

            グリッド.Add(dateText);
            グリッド.Add(secondText);

            grid.Add(グリッド);

            // When requested, the button shows for each date according to ShowAddLineButton, with
            // AddLineButtonLabel as its text and accessible name. Its flyout shows the primary
            // label next to an info image.
            if (showMoreLineButton)
            {
                XElement btn = new XElement(xmlns + "Button", new XAttribute("Style", "{StaticResource BorderlessButtonStyle}"),
                    new XAttribute("Grid.Column", "1"), new XAttribute("Margin", "0 0 0 4"), new XAttribute("FontSize", "{StaticResource Sunrise12}"),
                    new XAttribute("Visibility", "{Binding ShowAddLineButton}"), new XAttribute("Content", "{Binding AddLineButtonLabel}"),
                    new XAttribute("AutomationProperties.Name", "{Binding AddLineButtonLabel}"),
                    new XAttribute("AutomationProperties.ItemType", "TortenexTextButton"),
                    new XAttribute("HorizontalAlignment", "Left"), new XAttribute("VerticalAlignment", "Bottom"),
                    new XElement(xmlns + "Button.Flyout",
                        new XElement(xmlns + "Flyout",
                            new XAttribute("FlyoutPresenterStyle", "{StaticResource SunriseFlyoutStyle}"),
                            new XAttribute("Placement", "Bottom"),
                            new XElement(xmlns + "Grid",
                                new XAttribute("MinWidth", "220"),
                                new XElement(xmlns + "Grid.ColumnDefinitions",
                                    new XElement(xmlns + "ColumnDefinition",
                                        new XAttribute("Width", "Auto")
                                    ),
                                    new XElement(xmlns + "ColumnDefinition",
                                        new XAttribute("Width", "Auto")
                                    )
                                ),
                                new XElement(xmlns + "Image", new XAttribute("Source", "{Binding Converter={StaticResource CachedSVGImageConverter}, ConverterParameter=ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-question-info.svg}"),
                                    new XAttribute("Width", "28"), new XAttribute("HorizontalAlignment", "Left"), new XAttribute("VerticalAlignment", "Top"), new XAttribute("Height", "28"),
                                    new XAttribute("Margin", "12")),
                                new XElement(xmlns + "TextBlock",
                                    new XAttribute("Foreground", "#000100"), new XAttribute("FontFamily", "#Segoe UI"),
                                    new XAttribute("Margin", "0 12"),
                                    new XAttribute("FontSize", "15"),
                                    new XAttribute("Grid.Column", "1"),
                                    new XAttribute("Text", "{Binding " + labelFieldName + "}")
                                )
                            )
                        )
                    )
                );

                grid.Add(btn);
            }

            // The cell is wrapped in a DataTemplate that declares the x, local and vm prefixes and
            // is loaded at once, so each call returns a new template.
            return XamlReader.Load(new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                grid).ToString()) as DataTemplate;
        }
    }
}
