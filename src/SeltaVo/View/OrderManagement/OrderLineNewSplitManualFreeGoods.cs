/*
 * Lets one order line split its free goods by hand across the parent order's delivery dates, with
 * one numeric field for each date. Each field is bound to the line's SplitFreeGoods entry at the
 * same index. CreateControlInstance builds the grid only when every guard passes; otherwise it
 * returns null. These guards cover delivery orders, orders where the feature is disabled, bundle
 * packs and fixed kits. When the ExtPanel handed in through the ExtPanel property raises
 * SplitModeFinished, rows are appended for dates the grid does not show yet. Those rows are
 * registered with the panel, and Cleanup detaches the panel and drops the grid.
 */
using CommunityToolkit.WinUI;
using CommunityToolkit.WinUI.Helpers;
using global::Metadata.SeltaVo.Metadata.VaultLayout;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Core;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement {
    /// <summary>
    /// The ExtPanel property of IDataEntryExtPanelSupport is the only route by which this field
    /// learns that split mode finished.
    /// </summary>
    internal class OrderLineNewSplitManualFreeGoods : TortenexPageField, IDataEntryExtPanelSupport {
        /// <summary>
        /// Holds one auto-height row per shown delivery date, so its child count doubles as the
        /// number of dates already displayed; null until CreateControlInstance passes its guards
        /// and again after Cleanup.
        /// </summary>
        private Grid _mainGrid;

        private ExtPanel _extPanel;
        /// <summary>
        /// Resolved once per instance; only used to copy the limits and type of
        /// order_line__v.free_goods__v onto each per-date field.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public OrderLineNewSplitManualFreeGoods(DescribeFieldConfig descr) : base(descr) {
            DisplayNone = true;
        }

        internal override void InitPageField(TortenexSection section) {            
        }

        /// <summary>
        /// Requires a VMOrderLine data context with a parent order; a null return means no control
        /// is shown. Example: an order with three delivery dates gives three fields in rows 0, 1
        /// and 2.
        /// </summary>
        internal override FrameworkElement CreateControlInstance() {
            VMOrderLine line = GetDataContext() as VMOrderLine;
            if (line == null || line.Parent == null) {
                return null;
            }

            if (line.Parent.Order.delivery_order__v) {
                // should not split on delivery orders
                return null;
            }

            if (!line.Parent.IsSplitManualFreeGoodsEnabled) {
                return null;
            }

            if (line.IsBundlePack) {
                return null;
            }

            if (line is VMBundlePackOrderLine) {
                return null;
            }

            if (line.Product.IsFixedKit()) {
                return null;
            }

            _mainGrid = new Grid();

            // build the rows from existing delivery dates; additional dates will be added lazily
            int rowIndex = 0;
            if (line.Parent.DeliveryDates.Count > 0) {
                for (int i = 0; i < line.Parent.DeliveryDates.Count; i++) {
                    DeliveryDate item = line.Parent.DeliveryDates[i];
                    Microsoft.UI.Xaml.FrameworkElement deliveryInfoControl = BuildDeliveryInfo(i, item);
                    _mainGrid.Children.Add(deliveryInfoControl);
                    _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(deliveryInfoControl, rowIndex++);
                }
            }

            return _mainGrid;
        }

        // Build one delivery position control for a given index using the line's DeliveryDates collection.
        private Microsoft.UI.Xaml.FrameworkElement BuildDeliveryInfo(int index, DeliveryDate item) {
            Border border = new Border();
            SolidColorBrush splitModeBackgroundBrush = Microsoft.UI.Xaml.Application.Current.Resources["SplitModeBackground"] as SolidColorBrush;
            border.Background = splitModeBackgroundBrush;
            
            Field df = _metadataProvider.GetFieldDefn("order_line__v", "free_goods__v", true);            
            // The name freeGood plus index keeps each per-date field distinct, while min, max and
            // type follow the free goods metadata, so every date gets the same limits as the
            // line's own free goods field.
            DescribeFieldConfig itemDataField = new DescribeFieldConfig(new Field {
                    Name = "freeGood" + index,
                    MinValue = df.MinValue,
                    MaxValue = df.MaxValue,
                    Type = df.Type,
                    IsCustom = true,
                    Label = string.Empty
                }, null, null) {
                ReadOnly = item.Locked, // Disable editing if locked
                AllowNegativeNumber = false
            };
            // IMPORTANT BIND TO VMOrderLine (SplitFreeGoods is in the orderline not delivery date)
            itemDataField.DescribeField.BindProperty = "SplitFreeGoods[" + index + "]";
            itemDataField.Parent = this.VMField.DescribeControl.Parent;
            // Editability follows CanManualSplitFree on the data context on top of the per-date
            // ReadOnly flag.
            itemDataField.EnableBinding = new Binding { Path = new PropertyPath("CanManualSplitFree") };
            // bind label and secondary label to this position's DeliveryDate
            VMOrderLine line = GetDataContext() as VMOrderLine;

            TortenexNumericField extControl = new TortenexNumericField(itemDataField) {
                    DataEntryField = true,
                    Parent = this.Parent,
                };
            // Label and control width both reuse this page field's ControlWidth.
            extControl.LabelWidth = extControl.ControlWidth = this.ControlWidth;
            extControl.SkipRequired = true;

            Microsoft.UI.Xaml.FrameworkElement control = extControl.CreateControl();

            ExtField extControlField = control as ExtField;
            // The date labels are only attached when CreateControl returns an ExtField; any other
            // control is wrapped without labels.
            if (extControlField != null) {
                extControlField.DataSetting.AllowSpiltErrorIcon = true;
                extControlField.DataSetting.DefaultBackgroundBrush = splitModeBackgroundBrush;                
                Binding labelBinding = new Binding();
                // For an item at position 2 the path is Parent.DeliveryDates[2].DateText; OneWay
                // lets the label follow the date's text without writing back.
                string path = $"Parent.DeliveryDates[{line.Parent.DeliveryDates.IndexOf(item)}].DateText";
                labelBinding.Path = new PropertyPath(path);
                labelBinding.Mode = BindingMode.OneWay;
                extControlField.SetBinding(ExtField.LabelProperty, labelBinding);

                Binding secondaryLabelBinding = new Binding();
                secondaryLabelBinding.Path = new PropertyPath($"Parent.DeliveryDates[{line.Parent.DeliveryDates.IndexOf(item)}].SecondaryText");
                secondaryLabelBinding.Mode = BindingMode.OneWay;
                extControlField.SetBinding(ExtField.SecondaryLabelProperty, secondaryLabelBinding);
            }

            border.Child = control;
            return border;
        }

        /// <summary>
        /// Unsubscribes from the old panel before subscribing to the new one, and ignores an
        /// unchanged value, so the handler is attached at most once and setting null detaches it.
        /// </summary>
        public ExtPanel ExtPanel {
            get { return _extPanel; }
            set {
                if (_extPanel != value) {
                    if (_extPanel != null) {
                        _extPanel.SplitModeFinished -= SplitModeFinished;
                    }
                    _extPanel = value;
                    if (_extPanel != null) {
                        _extPanel.SplitModeFinished += SplitModeFinished;
                    }
                }
            }
        }

        //  Add the new delivery info the the UI if there are more than the existing delivery info.
        private void SplitModeFinished(object sender, System.EventArgs e) {
            // Repeats the guards of CreateControlInstance so rows are only appended for lines that
            // qualify for a split grid.
            VMOrderLine line = GetDataContext() as VMOrderLine;
            if (line == null || line.Parent == null) {
                return;
            }

            if (line.Parent.Order.delivery_order__v) {
                return;
            }

            VMOrder order = line.Parent;
            if (!order.IsSplitManualFreeGoodsEnabled) {
                return;
            }

            if (line.IsBundlePack) {
                return;
            }

            if (line is VMBundlePackOrderLine) {
                return;
            }

            if (line.Product.IsFixedKit()) {
                return;
            }

            // Only growth is handled. Example: a grid showing 2 dates and an order with 4 adds
            // indices 2 and 3, and fewer dates than rows adds nothing.
            if (order.DeliveryDates.Count > _mainGrid.Children.Count) {
                for (int i = _mainGrid.Children.Count; i < order.DeliveryDates.Count; i++) {
                    DeliveryDate item = line.Parent.DeliveryDates[i];
                    Microsoft.UI.Xaml.FrameworkElement deliveryInfoControl = BuildDeliveryInfo(i, item);
                    // Read before the child is added, so the row number equals i.
                    int row = _mainGrid.Children.Count;
                    _mainGrid.Children.Add(deliveryInfoControl);
                    _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(deliveryInfoControl, row);
                    // Need to update the mapping in the ExtPanel to include these new panels; otherwise, validation errors won't show up.
                    List<Microsoft.UI.Xaml.UIElement> children = _extPanel.mapParentChild[_mainGrid];
                    // mapChild is pointed at the grid's child list before ProcessControlInfo, and
                    // afterwards the last entry of that list is mapped back to the grid; the count
                    // check skips the back-mapping when the list is empty.
                    _extPanel.mapChild = children;
                    _extPanel.ProcessControlInfo(deliveryInfoControl, false);
                    if (children.Count - 1 >= 0) {
                        _extPanel.mapChildParent[children[children.Count - 1]] = _mainGrid;
                    }
                }
            }
        }

        /// <summary>
        /// Clears ExtPanel through its setter so the SplitModeFinished handler is removed before
        /// the grid is dropped and the base cleanup runs.
        /// </summary>
        public override void Cleanup() {
            ExtPanel = null;            
            _mainGrid = null;
            base.Cleanup();
        }
    }
}
