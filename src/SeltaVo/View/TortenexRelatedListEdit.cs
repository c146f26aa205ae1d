/*
 * Builds an editable related list split in two: a left part holding the action column and the
 * first visible field, and a main part holding the remaining visible fields, each with its own
 * header grid and item template. buildFullRelatedList fixes the order: action column width,
 * header, both templates, item binding, then an edit page when the user may create or update the
 * object. Cell markup is assembled as XElement trees from the field descriptions and parsed with
 * XamlReader. Headers and cells share one width rule, so columns line up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Text;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using static SeltaVo.View.Controls.TortenexSunriseHeader;

namespace SeltaVo.View
{
    class TortenexRelatedListEdit : TortenexRelatedList
    {
        #region Fields and properties
        /// <summary>
        /// Resolved once per instance from the service locator and used for the create and update
        /// permission checks in InitEditPage.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        private ObservableCollection<VMBase> _itemsSource = new ObservableCollection<VMBase>();
        /// <summary>
        /// Has no setter, so the list stays bound to this one collection; adding or removing VMBase
        /// items updates the rows through collection change notifications.
        /// </summary>
        internal ObservableCollection<VMBase> ItemsSource
        {
            get { return _itemsSource; }
        }

        /// <summary>
        /// Stays null unless InitEditPage finds permission and a child-page config that yields a
        /// page.
        /// </summary>
        internal TortenexPage EditPage { get; set; }

        internal FrameworkElement Control { get; set; }

        /// <summary>
        /// Width of the leading action column; null drops that column from both the header and the
        /// first-column template.
        /// </summary>
        internal GridLength? ActionColWidth;

        // Tracking first-column and rest-column's width
        private double _firstColumnWidth = 0;
        private double _restColumnWidth = 0;

        #endregion
        /// <summary>
        /// Points View at the collection held here.
        /// </summary>
        internal override void BindItemsSource()
        {
            View.ItemsSource = ItemsSource;
        }
        /// <summary>
        /// Returns an empty list, so this list contributes no action buttons; BuildCustomButtons
        /// below adds none either.
        /// </summary>
        internal override List<ButtonBase> BuildActionButtons(SObject sobj)
        {
            return [];
        }
        internal override void BuildCustomButtons(SObject sobj, List<ButtonBase> buttons)
        {
        }
        /// <summary>
        /// Order matters: ActionColWidth must be set before SetupHeader and the templates read it,
        /// and _rl must exist before the header, templates and binding are attached to it.
        /// </summary>
        internal override FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
           _isFullListView = isFullListView;

            _rlControl = new StackPanel(); 
            _rl = new TortenexListView2
            {
                SelectionMode = ListViewSelectionMode.Single,
                ItemContainerStyle = Microsoft.UI.Xaml.Application.Current.Resources["RelatedListListViewItemStyle"] as Microsoft.UI.Xaml.Style,
                IsSwipeEnabled = false,
                Style = Microsoft.UI.Xaml.Application.Current.Resources["SunriseTortenexListView2View"] as Microsoft.UI.Xaml.Style,
            };

            // Set action col width
            InitActionColumnWidth();

            SetupHeader();
            _rlControl.Children.Add(_rl);

            buildRelatedListForView();
            BindItemsSource();

            // Init edit page
            InitEditPage();

            return _rlControl;
        }

        /// <summary>
        /// Leaves EditPage untouched when the user may neither update nor create the object, or
        /// when the describe control is not a child-page related-list config.
        /// </summary>
        protected virtual void InitEditPage()
        {
            // No need to add edit button if no permission to create in related list edit
            // Only Child Related List Create (SAL/PBL) will show in DaaV
            if (_metadataProvider.CanUpdate(DescribeControl.ObjectName, checkDcr: true)
                || _metadataProvider.CanCreate(DescribeControl.ObjectName, checkDcr: true))
            {
                if (DescribeControl is DescribeRelatedListConfigByChildPage describeRelatedListConfig)
                {
                    // Describes the edit layout for the child record type; a null config means no
                    // edit page.
                    DescribePageConfigBase config = DescribePageBuilder.CreatePageConfig(describeRelatedListConfig.ObjectName, describeRelatedListConfig.ChildRecordType, SeltaVo.Metadata.eObjectState.Edit);

                    if (config != null)
                    {
                        EditPage = config.CreateTortenexPage(null);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can pick another width or set null to drop the action column.
        /// </summary>
        internal virtual void InitActionColumnWidth()
        {
            //the default 40
            ActionColWidth = new GridLength (40);
        }

        /// <summary>
        /// Builds a new ColumnDefinition from ActionColWidth on each call, or returns null when
        /// there is no action column, which SetupHeader uses to leave that column out.
        /// </summary>
        internal virtual ColumnDefinition GetActionColumnDefinition() 
        {

            return ActionColWidth == null ? null : new ColumnDefinition {
                Width = (GridLength)ActionColWidth
            };
        }
        /// <summary>
        /// Width of the left part (action column plus first visible field) as last computed by
        /// SetupHeader; 0 before it runs.
        /// </summary>
        public virtual double FirstColumnWidth 
        {
            get { return _firstColumnWidth; } 
        }

        /// <summary>
        /// Sum of the widths of the other visible fields from the last SetupHeader call.
        /// </summary>
        public virtual double RestColumnsWidth 
        {
            get { return _restColumnWidth; }
        }

        /// <summary>
        /// Splits the header like the item templates: the left grid holds the action column and the
        /// first visible field, the right grid holds the rest from column 0. Example: with the 40
        /// action column and visible fields text, address, text, FirstColumnWidth is 40 plus one
        /// standard width and RestColumnsWidth is three standard widths.
        /// </summary>
        public override void SetupHeader()
        {
            Border headerLeft = getHeaderBorder();
            Border headerRight = getHeaderBorder();
            // Only this border gets a right edge; it ends up holding the left grid, so the line
            // separates the first column from the rest.
            headerRight.BorderThickness = new Thickness(0, 1, 1, 0);

            var leftHeaderGrid = new Grid();
            var leftHeaderRowDefinition = new RowDefinition { Height = GridLength.Auto };
            leftHeaderGrid.RowDefinitions.Add(leftHeaderRowDefinition);

            var rightHeaderGrid = new Grid();
            rightHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto} );

            // Reset so a repeated call does not add onto earlier totals.
            _firstColumnWidth = 0;
            _restColumnWidth = 0;

            //add the action column
            ColumnDefinition actionColumnDefinition = GetActionColumnDefinition();
            if (actionColumnDefinition != null) 
            {
                _firstColumnWidth = ActionColWidth.Value.Value;
                leftHeaderGrid.ColumnDefinitions.Add(actionColumnDefinition);
            }

            // column index starts following the delete button as it should stay in the same column regardless
            int columnIndex = leftHeaderGrid.ColumnDefinitions.Count;

            bool isFirstColumn = true;

            foreach (DescribeFieldConfig df in DescribeControl.PageFields)
            {
                // Fields that ToHide accepts take no column in either grid.
                if (!ToHide(df))
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    // Uses the same width rule as the cell templates, keeping headers above their
                    // cells.
                    cd.Width = new GridLength(GetColumnWidth(df, columnIndex));

                    if(isFirstColumn) 
                    {
                        leftHeaderGrid.ColumnDefinitions.Add(cd);
                        _firstColumnWidth += cd.Width.Value;
                    }
                    else 
                    {
                        rightHeaderGrid.ColumnDefinitions.Add(cd);
                        _restColumnWidth += cd.Width.Value;
                    }

                    // Headers take no hit tests and align right for numeric fields, matching the
                    // cell text alignment.
                    TortenexSunriseHeader header = new TortenexSunriseHeader
                    {
                        Wrap = false,
                        Header = df.GetColumnHeaderLabel(),
                        IsHitTestVisible = false,
                        HeaderHorizontalContentAlignment = df.DefnField.IsNumberFieldType ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                        HeaderName = df.DefnField.Name
                    };

                    if(isFirstColumn) 
                    {
                        leftHeaderGrid.Children.Add(header);
                        Grid.SetColumn(header, columnIndex);
                        
                        // After the first field, indices restart at 0 because the remaining
                        // headers go into the right grid.
                        isFirstColumn = false;
                        columnIndex = 0;
                    } 
                    else 
                    {
                        rightHeaderGrid.Children.Add(header);
                        // Post-increment places each later header in the next right-grid column.
                        Grid.SetColumn(header, columnIndex++);
                    }
                }
            }
            // The names cross over: headerLeft carries the right grid into TopContent and
            // headerRight carries the left grid into TopLeftContent.
            headerLeft.Child = rightHeaderGrid;
            headerRight.Child = leftHeaderGrid;
            _rl.TopContent = headerLeft;
            _rl.TopLeftContent = headerRight;
        }
        public override FrameworkElement buildRelatedListUI()
        {
            // Always builds the full list view through the default argument.
            return buildFullRelatedList();
        }
        internal override XElement CreateElement(DescribeFieldConfig field, int count)
        {
            Field defnField = field.DefnField;

            // a string that Binds to a reference,
            // unlike just name field
            bool isReferenceField = !String.IsNullOrEmpty(defnField.ReferenceTo) &&
                                    !String.Equals(defnField.ReferenceTo, "person__v") &&
                                     defnField.RelationshipOutboundName != null;

            // is Name field?
            bool isNameField = defnField.Name.Equals("name__v");

            // Boolean is tested first, so a Boolean name or reference field still gets a checkbox.
            // A reference here needs a target other than person__v and an outbound name; other
            // reference fields fall through to the plain TextBlock.
            if (field.DefnField.Type == FieldType.Boolean)
            {
                return CreateCheckboxElement(field, count);
            }
            else if (isReferenceField || isNameField)
            {
                string path = "";

                // Name field should go one level up
                // Name will never be a real reference name
                if (isReferenceField)
                {
                    // For an outbound name X this yields {Binding Path=References[X]}, passed on
                    // as the command parameter.
                    path = "{Binding Path=References[" + defnField.RelationshipOutboundName + "]}";
                }
                else
                {
                    // If outbound name is not set, it is a name__v
                    path = "{Binding}";
                }

                return CreateReferenceElement(field, count, path);
            }
            else
            {
                // Foreground follows IsRLSelected through a converter with Black as fallback;
                // MaxHeight 56 with ellipsis trimming caps the cell, and number fields align
                // right.
                return new XElement(xmlns + "TextBlock",
                                    new XAttribute("Text", GetBinding(field)),
                                    new XAttribute("Grid.Column", count),
                                    new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                                    new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                                    new XAttribute("IsHitTestVisible", false),
                                    new XAttribute("MaxHeight", "56"),
                                    new XAttribute("TextTrimming", "CharacterEllipsis"),
                                    new XAttribute("HorizontalAlignment", field.DefnField.IsNumberFieldType ? "Right" : "Left"),
                                    new XAttribute("Margin", "15, 0"),
                                    new XAttribute("VerticalAlignment", "Center"));
            }
        }

        protected override XElement CreateCheckboxElement(DescribeFieldConfig field, int gridCount)
        {
            return base.CreateCheckboxElement(field, gridCount);
        }

        /// <summary>
        /// Fields with a reference target bind BindProperty directly; the rest add the
        /// ValueToViewOnRelatedListEdit converter with ObjectName.FieldName as parameter, and
        /// read-only currency fields add the record's currency code. Example: object obj, field
        /// amt, read-only currency in EUR gives ConverterParameter =obj.amt.EUR.
        /// </summary>
        protected virtual string GetBinding(DescribeFieldConfig field)
        {
            StringBuilder sb = new StringBuilder("{Binding Path=");
            if (!String.IsNullOrEmpty(field.DefnField.ReferenceTo))
            {
                sb.Append(field.BindProperty);
            }
            else
            {
                sb.Append(field.BindProperty);
                sb.Append(", Converter = {StaticResource ValueToViewOnRelatedListEdit}, ConverterParameter =");
                sb.Append(DescribeControl.ObjectName).Append(".").Append(field.DefnField.Name);
                // If the data context chain yields null, Append adds nothing after the dot, so the
                // parameter ends in a dot.
                if (field.DefnField.IsCurrency && field.ReadOnly)
                    sb.Append(".").Append(DataContext?.BaseDataContext?.Model?.CurrencyIsoCode);
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Lays out a reference cell as a grid in column gridCount holding the value text and, for
        /// fields with a reference target, an italic placeholder whose visibility a converter
        /// decides from Model and the parameter FieldName|OutboundName.
        /// </summary>
        protected override XElement CreateReferenceElement(DescribeFieldConfig field, int gridCount, string cmdParameter)
        {
            var outerGrid = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", gridCount));

            // Falls back to Not Available when the message catalog has no entry.
            string notAvailableString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");
            if ((!String.IsNullOrEmpty(field.DefnField.ReferenceTo)))
            {
                // The outer grid defines no columns, so this placeholder and the value text share
                // its one cell.
                XElement noLookupTextBlock = new XElement(xmlns + "TextBlock",
                    new XAttribute("Text", notAvailableString),
                    new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                    new XAttribute("FontStyle", "Italic"),
                    new XAttribute("Visibility", "{Binding Model, Converter={StaticResource NotAvailableStringVisibilityConverter}, ConverterParameter=\"" + field.DefnField.Name + "|" + field.DefnField.RelationshipOutboundName + "\"}"));

                outerGrid.Add(noLookupTextBlock);
            }

            // Doubled braces escape String.Format, giving {Binding Path=P,Mode=OneWay} for bind
            // property P.
            string binding = String.Format("{{Binding Path={0},Mode=OneWay}}", field.BindProperty);
            XElement textBlock = new XElement(xmlns + "TextBlock",
                new XAttribute("Text", binding),
                new XAttribute("Grid.Column", gridCount),
                new XAttribute("TextWrapping", "Wrap"),
                new XAttribute("TextTrimming", "WordEllipsis"),
                new XAttribute("MaxHeight", "56"),
                new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                new XAttribute("FontSize", "{StaticResource Sunrise14}"),
                new XAttribute("HorizontalAlignment", "Left"),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("Margin", "15,0,0,0"));

            outerGrid.Add(textBlock);
            return outerGrid;
        }

        /// <summary>
        /// An empty 60-wide TextBlock for the action cell; with no Grid.Column it lands in column
        /// 0.
        /// </summary>
        internal virtual XElement CreateActionElement()
        {
            return new XElement(xmlns + "TextBlock", new XAttribute("Width", "60"));
        }

        /// <summary>
        /// The full-view template is cached on DescribeControl and built only once, while the
        /// first-column template is rebuilt on every call.
        /// </summary>
        internal override void buildRelatedListForView()
        {
            if (DescribeControl.FullViewDataTemplate == null)
            {
                DescribeControl.FullViewDataTemplate = BuildDataTemplate();
            }

            //for ListView2
            _rl.LeftColumnTemplate = BuildFirstColumnDataTemplate();
            _rl.ItemTemplate = DescribeControl.FullViewDataTemplate;
        }

        /// <summary>
        /// Builds the left column template: a bordered grid with a transparent button bound to
        /// RLItemSelectedCommand, the optional action cell, and the first visible field.
        /// </summary>
        protected override DataTemplate BuildFirstColumnDataTemplate()
        {
            XElement grid = null;
            XElement coldefs = null;

            // create the data template wrapper
            XElement template = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XElement(xmlns + "Border",
                    new XAttribute("Background", "{ThemeResource SystemControlBackgroundAltHighBrush}"),
                    new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultBrush}"),
                    new XAttribute("BorderThickness", "0 0 1 1"),
                    grid = new XElement(xmlns + "Grid",
                        new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                        new XAttribute("VerticalAlignment", "Center"),
                        new XElement(xmlns + "Grid.RowDefinitions",
                            new XElement(xmlns + "RowDefinition",
                                new XAttribute("Height", DefaultRowHeight))),
                        coldefs = new XElement(xmlns + "Grid.ColumnDefinitions"))));

            // button
            XElement button = new XElement(xmlns + "Button",
                                new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                                new XAttribute("Grid.Column", "0"),
                                new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));
            // Added before the cells, so later children draw over it; taps on the row reach its
            // command where cells take no hit tests.
            grid.Add(button);

            int columnIndex = 0;

            // add the action column if present
            // basically everything is columnIndex + 1
            if (ActionColWidth.HasValue)
            {
                // Shifts the field to column 1 so it follows the action column.
                columnIndex = 1;

                // build the action column definition
                XElement asElement = new XElement(xmlns + "ColumnDefinition",
                    new XAttribute("Width", ActionColWidth.Value));
                coldefs.Add(asElement);

                grid.Add(CreateActionElement());
            }


            // Stops after the first field that is not hidden, so only that field joins the left
            // column; later fields go to BuildDataTemplate.
            foreach (DescribeFieldConfig df in DescribeControl.PageFields)
            {
                if (!ToHide(df))
                {
                    XElement cs = new XElement(xmlns + "ColumnDefinition",
                                    new XAttribute("Width", GetColumnWidth(df, columnIndex).ToString()));
                    coldefs.Add(cs);

                    // add cell value
                    XElement valueElement = CreateElement(df, columnIndex++);
                    grid.Add(valueElement);

                    // only the first visible field goes into the first column
                    break;
                }
            }

            // Set after the loop because the span is the final column count: 2 with the action
            // column and a field, 1 with only a field.
            button.Add(new XAttribute("Grid.ColumnSpan", columnIndex));

            // Parses the markup into a DataTemplate; the cast gives null if the root is not one.
            return XamlReader.Load(template.ToString()) as DataTemplate;
        }

        /// <summary>
        /// Builds the main item template for every visible field except the first, numbering
        /// columns from 0 to match the right header grid.
        /// </summary>
        protected override DataTemplate BuildDataTemplate()
        {
            XElement grid = null;
            XElement coldefs = null;
            // create the data template wrapper
            XElement template = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                    grid = new XElement(xmlns + "Grid",
                        new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                        new XAttribute("VerticalAlignment", "Center"),
                        new XElement(xmlns + "Grid.RowDefinitions",
                            new XElement(xmlns + "RowDefinition",
                                new XAttribute("Height", DefaultRowHeight))),
                        coldefs = new XElement(xmlns + "Grid.ColumnDefinitions")));

            int columnIndex = 0;

            bool isFirstColumn = true;

            foreach (DescribeFieldConfig df in DescribeControl.PageFields)
            {
                if (!ToHide(df))
                {
                    //skip the first column - handled by FirstColumnDataTemplate
                    if(isFirstColumn) 
                    {
                        // The first visible field is left to BuildFirstColumnDataTemplate; with
                        // visible A, B, C, this template puts B in column 0 and C in column 1.
                        isFirstColumn = false;
                        continue;
                    } 

                    XElement cs = new XElement(xmlns + "ColumnDefinition",
                        new XAttribute("Width", GetColumnWidth(df, columnIndex).ToString()));
                    coldefs.Add(cs);

                    // add cell value
                    XElement valueElement = CreateElement(df, columnIndex++);
                    grid.Add(valueElement);
                }
            }

            return XamlReader.Load(template.ToString()) as DataTemplate;
        }
        /// <summary>
        /// Reports Visible unconditionally.
        /// </summary>
        internal override Visibility ToRender() 
        {
            return Microsoft.UI.Xaml.Visibility.Visible;
        } 
        /// <summary>
        /// Address fields get twice STANDARD_COLUMN_WIDTH and all others one; columnIndex is not
        /// used. The header and both templates call this, so their widths agree.
        /// </summary>
        protected override int GetColumnWidth(DescribeFieldConfig field, int columnIndex) 
        {
            return field.DefnField.Type == FieldType.Address ? STANDARD_COLUMN_WIDTH * 2 : STANDARD_COLUMN_WIDTH;
        }
    }
}
