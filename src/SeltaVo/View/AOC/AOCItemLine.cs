/*
 * Shows the items of an AOC view model as an editable related list, with the first visible field
 * pinned in its own left column and the other fields in the main area. SetupHeader builds two
 * header grids from DescribeControl.PageFields, records their widths and resets the sort column.
 * buildRelatedListForView then supplies the row templates, and BuildFirstColumnDataTemplate
 * produces the pinned cell from generated XAML. A header click updates the shared
 * CurrentSortColumn and the sort arrows, hands the column to the view model through Sort, and
 * rebuilds the items source.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.AOC;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.View.AOC
{
    class AOCItemLine : TortenexRelatedListEdit
    {
        /// <summary>
        /// View model supplied at construction; it holds the items that BindItemsSource lists and
        /// receives the sort parameter in Sort.
        /// </summary>
        VMAOC _vm;
        /// <summary>
        /// Width of the pinned first column, filled by SetupHeader; it stays 0 until that has run.
        /// </summary>
        private double _firstColumnWidth = 0.0;
        /// <summary>
        /// Sum of the widths of every other visible column. For widths 150, 100 and 80, SetupHeader
        /// leaves 150 in _firstColumnWidth and 180 here.
        /// </summary>
        private double _restColumnWidth = 0.0;

        public AOCItemLine(VMAOC vm)
        {
            _vm = vm;
        }

        /// <summary>
        /// Builds a new list on every call, placing each item through InsertByOrder instead of
        /// copying the collection as it stands, and assigns it as the items source; Sort relies on
        /// this re-assignment to show a changed order.
        /// </summary>
        internal override void BindItemsSource()
        {
            List<VMAOCItem> aocItems = new List<VMAOCItem>();
            foreach (VMAOCItem entry in _vm.AOCItems)
            {
                aocItems.InsertByOrder(entry);
            }
            View.ItemsSource = aocItems;
        }

        public double FirstColumnWidth
        {
            get { return this._firstColumnWidth; }
        }

        public double RestColumnsWidth
        {
            get { return this._restColumnWidth; }
        }

        /// <summary>
        /// The first visible field goes into one grid and every later field into the other; each
        /// width comes from GetColumnWidth with the field's index inside its own grid.
        /// </summary>
        public override void SetupHeader()
        {
            Border lhs = getHeaderBorder();

            Border rhs = getHeaderBorder();
            rhs.BorderThickness = new Thickness(0, 1, 1, 0);

            Grid rhsHeaders = new Grid();
            RowDefinition headerRow0 = new RowDefinition();
            headerRow0.Height = GridLength.Auto;
            rhsHeaders.RowDefinitions.Add(headerRow0);

            Grid lhsHeaders = new Grid();
            lhsHeaders.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Both widths are reset on each header rebuild.
            _firstColumnWidth = 0.0;
            _restColumnWidth = 0.0;

            // Starts at 0 because the grid is new; it is the column for the first field, then is
            // reset to 0 and counted up for the other grid.
            int columnIndexInLhsGrid = lhsHeaders.ColumnDefinitions.Count;
            // Cleared so that columnHeader_Click only sees the headers of this build.
            _buttons.Clear();

            // Sort state goes back to the default column on every rebuild; no header arrows are
            // set here.
            CurrentSortColumn = GetDefaultSortColumn();

            bool isFirstColumn = true;
            foreach (SeltaVo.View.Metadata.DescribeFieldConfig desc in this.DescribeControl.PageFields)
            {
                // Hidden fields take no column in either grid, so they shift no index.
                if (ToHide(desc))
                {
                    continue;
                }

                ColumnDefinition column = new ColumnDefinition();
                column.Width = new GridLength(GetColumnWidth(desc, columnIndexInLhsGrid));
                if (isFirstColumn)
                {
                    lhsHeaders.ColumnDefinitions.Add(column);
                    this._firstColumnWidth += column.Width.Value;
                }
                else
                {
                    rhsHeaders.ColumnDefinitions.Add(column);
                    this._restColumnWidth += column.Width.Value;
                }

                TortenexSunriseHeader header = new TortenexSunriseHeader();
                header.Wrap = false;
                header.Header = desc.GetColumnHeaderLabel();
                header.HeaderClick += new RoutedEventHandler(columnHeader_Click);
                _buttons.Add(header);
                global::Metadata.SeltaVo.Metadata.VaultObject.Field field = desc.DefnField;
                header.HeaderHorizontalContentAlignment = field.IsNumberFieldType ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                header.HeaderName = desc.DefnField.Name;
                // Only reference fields that have an outbound relationship name get that name as a
                // fourth argument.
                if (!String.IsNullOrEmpty(field.ReferenceTo) && field.RelationshipOutboundName != null)
                {
                    header.HeaderCommandParameter = new RelatedlistSortCmdParam(field.Name,
                        this.DescribeControl.ObjectName, this.DescribeControl.Name, field.RelationshipOutboundName);
                }
                else
                {
                    header.HeaderCommandParameter = new RelatedlistSortCmdParam(field.Name,
                        this.DescribeControl.ObjectName, this.DescribeControl.Name);
                }

                if (isFirstColumn)
                {
                    lhsHeaders.Children.Add(header);
                    Grid.SetRow(header, 0);
                    Grid.SetColumn(header, columnIndexInLhsGrid);

                    isFirstColumn = false;
                    // Reset for the other grid: the second visible field lands in column 0, the
                    // third in column 1, and so on.
                    columnIndexInLhsGrid = 0;
                }
                else
                {
                    rhsHeaders.Children.Add(header);
                    Grid.SetRow(header, 0);
                    Grid.SetColumn(header, columnIndexInLhsGrid);
                    ++columnIndexInLhsGrid;
                }
            }

            // The grid with the remaining fields goes to TopContent and the first-field grid goes
            // to TopLeftContent, inside borders named the other way round; only the TopLeftContent
            // border has the right-hand line.
            lhs.Child = rhsHeaders;
            rhs.Child = lhsHeaders;

            _rl.TopContent = lhs;
            _rl.TopLeftContent = rhs;
        }

        internal override void buildRelatedListForView()
        {
            // Without a data context no templates are built, and the list keeps the templates it
            // already had.
            if (this.DataContext == null)
            {
                return;
            }

            this._rl.ItemTemplate = BuildDataTemplate();
            this._rl.LeftColumnTemplate = BuildFirstColumnDataTemplate();
        }

        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            // The click comes from the Button inside the header, and its parent is the header that
            // carries the sort parameter.
            TortenexSunriseHeader header = (sender as Button).Parent as TortenexSunriseHeader;
            if (header == null)
            {
                return;
            }

            RelatedlistSortCmdParam param = header.HeaderCommandParameter as RelatedlistSortCmdParam;
            // Clicking the current sort column flips its direction; any other column becomes the
            // sort column in ascending order.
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

            // Only the clicked header shows an arrow, matching the new direction; every other
            // header is cleared.
            foreach (TortenexSunriseHeader btn in _buttons)
            {
                if (btn == header)
                {
                    if (CurrentSortColumn.Ascending)
                    {
                        btn.ShowSortUp = true;
                        btn.ShowSortDown = false;
                    }
                    else
                    {
                        btn.ShowSortUp = false;
                        btn.ShowSortDown = true;
                    }
                }
                else
                {
                    btn.ShowSortUp = false;
                    btn.ShowSortDown = false;
                }
            }

            this.Sort(CurrentSortColumn);
        }

        /// <summary>
        /// Stores the parameter on the view model and rebuilds the items source; header arrows are
        /// not touched here.
        /// </summary>
        internal override void Sort(RelatedlistSortCmdParam param)
        {
            _vm.RelatedlistSortCmdParam = param;
            this.BindItemsSource();
        }

        /// <summary>
        /// Builds the pinned cell as XAML text and parses it with XamlReader.Load. The grid has one
        /// row at least 50 high, a background bound to IsRLSelected, and a transparent button in
        /// column 0 bound to RLItemSelectedCommand.
        /// </summary>
        protected override DataTemplate BuildFirstColumnDataTemplate()
        {
            XElement firstColumnRoot, firstColumnBindingRoot = null;
            XElement template = new XElement(xmlns + "DataTemplate",
                        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                        new XAttribute(XNamespace.Xmlns + "local", local),
                        new XAttribute(XNamespace.Xmlns + "vm", vm),
                        new XElement(xmlns + "Border",
                            new XAttribute("BorderBrush", "{StaticResource ColumnHeaderAccent}"),
                            new XAttribute("BorderThickness", "0 0 1 0"),
                            firstColumnRoot = new XElement(xmlns + "Grid",
                                new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XElement(xmlns + "Grid.RowDefinitions",
                        new XElement(xmlns + "RowDefinition",
                            new XAttribute("Height", "Auto"),
                            new XAttribute("MinHeight", "50"))),
                                firstColumnBindingRoot = new XElement(xmlns + "Grid.ColumnDefinitions"))));


            XElement auto = new XElement(xmlns + "Button",
                            new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                            new XAttribute("Grid.Column", "0"),
                            new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));
            // The button is added before the field element, so the element sits above it in the
            // grid's drawing order.
            firstColumnRoot.Add(auto);
            int columnIndexInLhsGrid = 0;
            foreach (SeltaVo.View.Metadata.DescribeFieldConfig desc in this.DescribeControl.PageFields)
            {
                if (ToHide(desc))
                {
                    continue;
                }
                XElement column = new XElement(xmlns + "ColumnDefinition",
                                        new XAttribute("Width", GetColumnWidth(desc, columnIndexInLhsGrid).ToString()));
                firstColumnBindingRoot.Add(column);

                XElement child = CreateElement(desc, columnIndexInLhsGrid++);
                firstColumnRoot.Add(child);
                // Only the first visible field goes into this template; the loop stops after it.
                break;
            }

            // ColumnSpan equals the number of columns added, which is 1 when a visible field
            // exists.
            auto.Add(new XAttribute("Grid.ColumnSpan", columnIndexInLhsGrid));
            return XamlReader.Load(template.ToString()) as DataTemplate;
        }
    }
}
