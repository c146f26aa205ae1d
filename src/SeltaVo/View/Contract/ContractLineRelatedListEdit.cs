/*
 * Builds the editable contract line list shown inside a contract page. Rows come straight from the
 * contract's ContractLines collection. Selection is bound two-way to RLSelectedLine. Each row gets
 * a selectable background button and a delete button. buildFullRelatedList sets the steps in
 * order: create the list view, add header and template, bind items, then start the edit page. For
 * contracts with ForSign set, one custom row template is built and reused.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using System.Xml.Linq;
using SQLite;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Contracts;
using Microsoft.UI.Xaml;
using SeltaVo.Model;
using SeltaVo.Helper;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Contract
{
    class ContractLineRelatedListEdit : TortenexRelatedListEdit
    {
        private DataTemplate _signaturePageOrderLine;

        /// <summary>
        /// The inner ListView of the new line view is published on the parent VContractPage. This
        /// assumes the parent page is always a VContractPage.
        /// </summary>
        public override FrameworkElement buildRelatedListUI()
        {          
            var viewContractLine = new ViewContractLine(this);

            (this.ParentPage as VContractPage).mainListView = viewContractLine.FindName("mainListView") as ListView;

            return Control = viewContractLine;
        }

        /// <summary>
        /// Returns 0 when the context is not a contract or it has no line collection.
        /// </summary>
        public override int RowsCount
        {
            get
            {
                int count = 0;
                var vmContract = DataContext.BaseDataContext as VMContract;
                if(vmContract != null && vmContract.ContractLines != null)
                {
                    count = vmContract.ContractLines.Count();
                }

                return count;
            }
        }

        /// <summary>
        /// The list view must exist before buildRelatedListForView runs, because that method sets
        /// _rl.ItemTemplate. The items must be bound before InitEditPage runs.
        /// </summary>
        internal override FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
            _isFullListView = isFullListView;
            _rlControl = new StackPanel();
            _rl = new TortenexListView2()
            {
                SelectionMode = ListViewSelectionMode.Single,
                ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
                IsSwipeEnabled = false,
                Style = Application.Current.Resources["SunriseTortenexListView2View"] as Style
            };

            var binding = new Binding();
            // TwoWay sends a tap in the list back to RLSelectedLine and lets code change the
            // highlighted row.
            binding.Path = new PropertyPath("RLSelectedLine");
            binding.Mode = BindingMode.TwoWay;
            _rl.SetBinding(TortenexListView2.SelectedItemProperty, binding);

            // Caps the list at 500 pixels. At the 71-pixel row height, about seven rows fit before
            // the list scrolls.
            _rl.MaxHeight = 500;
            InitActionColumnWidth();
            SetupHeader();
                        
            _rlControl.Children.Add(_rl);

            buildRelatedListForView();

            BindItemsSource();

            InitEditPage();

            return _rlControl;
        }

        /// <summary>
        /// The first Grid fills the row with a transparent button, so a tap anywhere on the row
        /// runs RLItemSelectedCommand. Its background follows IsRLSelected. The right-aligned inner
        /// grid holds the delete button, which shows only while ShowDelete is true.
        /// </summary>
        internal override XElement CreateActionElement()
        {
            var stackPanel = new XElement(xmlns + "Grid"
                , new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}")
                , new XElement(xmlns + "Button",
                     new XAttribute("Command", "{Binding RLItemSelectedCommand}")
                    , new XAttribute("Style", "{StaticResource SunriseTransparentButton}")));

            var secondColumn = new XElement(xmlns + "Grid", new XAttribute("HorizontalAlignment", "Right")
                    , new XElement(xmlns + "Button"
                        , new XAttribute("Visibility", "{Binding ShowDelete, Converter={StaticResource BooleanToVisibilityConverter}}")
                        ,new XAttribute("Style", "{StaticResource LineDeleteButtonStyle}")
                        , new XAttribute("Command", "{Binding CommandDelete}")));

            stackPanel.Add(secondColumn);

            return stackPanel;
        }

        public override string DefaultRowHeight
        {
            get { return "71"; }
        }

        /// <summary>
        /// The ObservableCollection itself is assigned, not a copy, so added or removed lines show
        /// up in the list at once. This assumes the context is a VMContract.
        /// </summary>
        internal override void BindItemsSource()
        {
            ObservableCollection<VMContractLine> source = (DataContext.BaseDataContext as VMContract).ContractLines;
            this.View.ItemsSource = source;
        }

        internal override void buildRelatedListForView()
        {
            base.buildRelatedListForView();

            // The signing template is built on first use and cached. Later rebuilds reuse the same
            // DataTemplate.
            if ((DataContext.BaseDataContext as VMContract).ForSign)
            {
                if (_signaturePageOrderLine == null)
                    _signaturePageOrderLine = BuildDataTemplate();
                _rl.ItemTemplate = _signaturePageOrderLine;
            }
        }

        internal override XElement CreateElement(DescribeFieldConfig field, int count)
        {
            XElement element = base.CreateElement(field, count);

            // The product cell is always replaced by a read-only TextBlock that ignores hits. It
            // gets its text from the whole Model through the converter with parameter "model". It
            // stays in grid column count, is capped at 56 pixels with an ellipsis, and changes
            // colour when the row is selected. Number-typed fields align right.
            if (field.DefnField.Name == "product__v")
            {
                element = new XElement(xmlns + "TextBlock",
                 new XAttribute("Text", "{Binding Path=Model, Converter={StaticResource ContractLineTotalOrderConverter2}, ConverterParameter=model}"),
                 new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
                 new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
                 new XAttribute("IsHitTestVisible", false),
                 new XAttribute("MaxHeight", "56"),
                 new XAttribute("TextTrimming", "CharacterEllipsis"),
                 new XAttribute("Grid.Column", count),
                 new XAttribute("HorizontalAlignment", field.DefnField.IsNumberFieldType ? "Right" : "Left"),
                 new XAttribute("Margin", "15, 0"),
                 new XAttribute("VerticalAlignment", "Center"));
            }

            return element;
        }
    }
}
