/*
 * Shows cycle-plan details with two product lists, personal and team, whose columns are built at
 * run time instead of from fixed markup. Field names come from two defaults plus a settings entry.
 * They are split by the "team_" prefix and kept only if the metadata provider knows them on the
 * product object. Each list's width feeds a column-width calculation, and the result drives both a
 * header built from controls and an item template built as XAML text and parsed. Layout runs once
 * at construction and again whenever a list's width changes by half a pixel or more.
 */
using CommonServiceLocator;
using DynamicData;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.SchedulerSidebar
{
    public sealed partial class CyclePlanDetailsCtrl : UserControl
    {
        private readonly ModalPopup? _modalPopup;
        private readonly VMCyclePlanDetails _vm;
        /// <summary>
        /// Last width a layout was applied for. NaN makes the comparison in the resize handler
        /// false, so the first size change always lays out.
        /// </summary>
        private double _productListLastWidth = Double.NaN;
        private double _teamProductListLastWidth = Double.NaN;
        private string[]? _productFields;
        private string[]? _teamProductFields;
        /// <summary>
        /// Minimum width for ordinary fields. The activity goal, actual and remaining columns use
        /// ShortColumnWidth instead.
        /// </summary>
        private const double ColumnWidth = 190;
        private const double ShortColumnWidth = 50;
        private const double ListViewChromeWidth = 2; // ListView background + padding
        
        internal CyclePlanDetailsCtrl(VMCyclePlanDetails vm, ModalPopup? modalPopup)
        {
            _modalPopup = modalPopup;
            _vm = vm;
            DataContext = vm;
            // InitializeComponent creates the named list views, so setting up their columns has to
            // come after it.
            InitializeComponent();
            SetupProductsListView();
        }

        void ChannelItem_Click(object sender, ItemClickEventArgs e)
        {
            // Closes the channel selection flyout through the view model once a channel item is
            // clicked.
            _vm.SelectionFlyoutOpen = false;
        }
        
        void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the hosting popup with the Secondary result. Without a popup the button does
            // nothing.
            _modalPopup?.Close(ContentDialogResult.Secondary);
        }

        private void SetupProductsListView()
        {
            // One container style is shared by both lists. It removes item padding and stretches
            // content, so each row's grid starts at the same edge as the header grid built with
            // the same widths.
            var itemStyle = new Style(typeof(ListViewItem));
            itemStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(0)));
            itemStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));

            _productFields = GetProductFields(false);
            _teamProductFields = GetProductFields(true);
            ProductListView.ItemContainerStyle = itemStyle;
            TeamProductListView.ItemContainerStyle = itemStyle;

            // Reapply columns on resize.
            ProductListView.SizeChanged += ProductsListView_SizeChanged;
            TeamProductListView.SizeChanged += ProductsListView_SizeChanged;

            // If ActualWidth is still 0 here, the usable width is below the sum and this pass
            // keeps the minimum widths until a SizeChanged event supplies a real width.
            ApplyProductsListViewLayout(ProductListView, _productFields, ProductListView.ActualWidth);
            ApplyProductsListViewLayout(TeamProductListView, _teamProductFields, TeamProductListView.ActualWidth);
        }

        private void ProductsListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = (TortenexListView)sender;
            // One handler serves both lists, and the sender decides which stored width and field
            // set are used.
            bool isTeam = listView == TeamProductListView;
            double lastWidth = isTeam ? _teamProductListLastWidth : _productListLastWidth;
            // Changes under half a pixel are ignored, so the header and template are not rebuilt
            // for sub-pixel differences.
            if (Math.Abs(lastWidth - e.NewSize.Width) < 0.5)
                return;
            if (isTeam)
                _teamProductListLastWidth = e.NewSize.Width;
            else
                _productListLastWidth = e.NewSize.Width;
            // Both field arrays are set in SetupProductsListView before this handler is attached.
            ApplyProductsListViewLayout(listView, isTeam ? _teamProductFields! : _productFields!, e.NewSize.Width);
        }

        // Resize columns to fill the available width evenly, keeping each at or above its minimum width.
        private void ApplyProductsListViewLayout(TortenexListView listView, string[] fields, double availableWidth)
        {
            var columnWidths = ComputeColumnWidths(fields, availableWidth);
            listView.Header = CreateProductsHeader(fields, columnWidths);
            listView.ItemTemplate = CreateProductsDataTemplate(fields, columnWidths);
        }

        private static double[] ComputeColumnWidths(string[] fields, double availableWidth)
        {
            // Each column starts at its field's minimum width. An empty field list returns an
            // empty array with nothing to share out.
            var widths = fields.Select(GetColumnWidth).ToArray();
            if (widths.Length == 0) return widths;

            double usable = availableWidth - ListViewChromeWidth;
            double sum = widths.Sum();
            // Spare space is split evenly. For example, two ordinary fields and one activity field
            // give 190+190+50 = 430. An available width of 602 leaves 600 usable, so each column
            // gains 170/3 ≈ 56.67. When the usable width is at or below the sum, the minimums are
            // returned unchanged.
            if (usable > sum)
            {
                double extra = (usable - sum) / widths.Length;
                for (int i = 0; i < widths.Length; i++)
                    widths[i] += extra;
            }
            return widths;
        }

        private static string[] GetProductFields(bool isTeamActivity)
        {
            // The name column and the matching last-activity date are always requested. They skip
            // the prefix filter but still face the metadata check below.
            string[] defaultFields = [
                "product_name__v",
                isTeamActivity ? "team_last_activity_date__v" : "last_activity_date__v"
            ];

            var metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            
            // first fetch the fields from the object-setting for this specific picklist that has all the fields for the multichannel objects
            var setting = TortenexSettings.GetSetting("mccp_popup_fields__v", "multichannel_settings__v");
            // A missing setting yields null. Entries are split on semicolons and defaults are
            // dropped so they aren't added twice. The "team_" prefix then sends each field to
            // either the team list or the personal list.
            var extraFields = setting?
                .Split(";", StringSplitOptions.RemoveEmptyEntries)
                .Where(f => !defaultFields.Contains(f) && (isTeamActivity ? f.StartsWith("team_") : !f.StartsWith("team_")))
                .ToArray(); // Avoid lazy evaluation

            // Add new fields for the extended experience
            var allFields = extraFields is { Length: > 0 } 
                ? [..defaultFields, ..extraFields]
                : defaultFields;

            // Only fields the metadata provider reports on mc_cycle_plan_product__v survive, so
            // even a default can be dropped and the result can be empty.
            return allFields
                .Where(f => metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", f))
                .ToArray(); // Avoid lazy evaluation
        }

        /// <summary>
        /// Returns the selected channel's own label for the goal, actual and remaining fields. Null
        /// means either no channel is selected or the field has no override, and the caller then
        /// falls back to metadata.
        /// </summary>
        private string? GetProductFieldLabelOverride(string fieldName)
        {
            var channel = _vm.SelectedChannel;
            if (channel == null) return null;
            return fieldName switch
            {
                "product_activity_goal__v"      or "team_product_activity_goal__v"      => channel.ChannelActivityGoalLabel,
                "product_actual_activity__v"    or "team_product_actual_activity__v"    => channel.ChannelActivityActualLabel,
                "product_activity_remaining__v" or "team_product_activity_remaining__v" => channel.ChannelActivityRemainingLabel,
                _ => null
            };
        }

        /// <summary>
        /// Covers the same six fields as the switch in GetProductFieldLabelOverride, so each column
        /// that can show a channel label gets the short width.
        /// </summary>
        private static bool IsOverriddenField(string fieldName) =>
            fieldName is "product_activity_goal__v" or "team_product_activity_goal__v"
                      or "product_actual_activity__v" or "team_product_actual_activity__v"
                      or "product_activity_remaining__v" or "team_product_activity_remaining__v";

        // Calculates the size of the columns.
        // Columns with overridden values are smaller because the words are shorter
        private static double GetColumnWidth(string fieldName) =>
            IsOverriddenField(fieldName) ? ShortColumnWidth : ColumnWidth;

        /// <summary>
        /// Each header cell is a bordered text block with a right divider, in a grid whose column
        /// widths match the item template's. The outer border draws the line under the header.
        /// </summary>
        private Border CreateProductsHeader(string[] fields, double[] widths)
        {
            var metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            var grid = new Grid();
            var borderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.THEME_TOOLBAR_BACKGROUND_LIGHT);
            var textBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.THEME_PRIMARY_FONT_COLOR_LIGHT);

            for (int i = 0; i < fields.Length; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(widths[i]) });
                // Labels are chosen in order: the channel override, then the metadata label, then
                // the raw field name when the label is null or empty.
                var fieldLabel = GetProductFieldLabelOverride(fields[i])
                                 ?? metadataProvider.GetObjectFieldLabel(fields[i], "mc_cycle_plan_product__v", "");
                var label = string.IsNullOrEmpty(fieldLabel) ? fields[i] : fieldLabel;

                var textBlock = new TextBlock
                {
                    Text = label,
                    Foreground = textBrush,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Padding = new Thickness(10, 8, 10, 8)
                };

                var border = new Border
                {
                    Child = textBlock,
                    BorderBrush = borderBrush,
                    BorderThickness = new Thickness(0, 0, 1, 0)
                };
                Grid.SetColumn(border, i);
                grid.Children.Add(border);

                // Tooltip for the case when the field name is not visible in the Header
                ToolTipService.SetToolTip(border, label);
            }

            return new Border
            {
                Child = grid,
                BorderBrush = borderBrush,
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
        }

        /// <summary>
        /// Builds the row template as XAML text and parses it with XamlReader, because the column
        /// count and bindings depend on a field list known only at run time.
        /// </summary>
        private static DataTemplate CreateProductsDataTemplate(string[] fields, double[] widths)
        {
            const string pathToProductFields = "mc_cycle_plan_product__v";

            var pres = (XNamespace)"http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            var x = (XNamespace)"http://schemas.microsoft.com/winfx/2006/xaml";
            var local = (XNamespace)"using:SeltaVo.View.Converter";

            // Declares the value converter as a grid resource keyed ValueConverter, which every
            // cell binding below references by StaticResource.
            var resources = new XElement(pres + "Grid.Resources",
                new XElement(local + "VMValueToViewConverter",
                    new XAttribute(x + "Key", "ValueConverter")));

            var columnDefs = new XElement(pres + "Grid.ColumnDefinitions");
            var borderDefs = new System.Collections.Generic.List<XElement>();

            for (int i = 0; i < fields.Length; i++)
            {
                // Widths use the invariant culture so the parsed XAML always reads a decimal
                // point, e.g. 246.67 rather than a comma-formatted 246,67.
                columnDefs.Add(new XElement(pres + "ColumnDefinition",
                    new XAttribute("Width", widths[i].ToString(CultureInfo.InvariantCulture))));

                // Each cell binds to the whole row item and passes
                // "mc_cycle_plan_product__v.<field>" as the converter parameter. For example,
                // product_name__v gives mc_cycle_plan_product__v.product_name__v.
                borderDefs.Add(new XElement(pres + "Border",
                    new XAttribute("Grid.Column", i.ToString()),
                    new XAttribute("Padding", "10,4"),
                    new XElement(pres + "TextBlock",
                        new XAttribute("Text", $"{{Binding Mode=OneWay, Converter={{StaticResource ValueConverter}}, ConverterParameter={pathToProductFields}.{fields[i]}}}"),
                        new XAttribute("TextTrimming", "CharacterEllipsis"))));
            }

            // The xmlns declarations give the x and converter namespaces prefixes in the
            // serialized text, so the Key attribute and converter element resolve when parsed.
            var root = new XElement(pres + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", x.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "conv", local.NamespaceName),
                new XElement(pres + "Grid",
                    resources,
                    columnDefs,
                    borderDefs));

            return (DataTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load(root.ToString());
        }
    }
}
