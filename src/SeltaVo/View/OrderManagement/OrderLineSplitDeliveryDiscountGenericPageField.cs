/*
 * Shows one delivery-discount field of an order line split by delivery date: a read-only header
 * with the line's own value, followed by one numeric row per delivery date of the parent order,
 * each bound to a VMDeliveryDiscountDetails in the line's SplitDeliveryDiscountDetails.
 * CreateControlInstance builds the first layout into _mainGrid; when the attached ExtPanel raises
 * SplitModeFinished, rows are appended for dates added since, and the panel's child maps are
 * updated for each new row. The two combined fields get the header only.
 */
using AutoMapper;
using Tortenex.CrmDesktop.Services;
using CommunityToolkit.WinUI.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using MDefnField = global::Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderLineSplitDeliveryDiscountGenericPageField : TortenexPageField, IDataEntryExtPanelSupport
    {
        /// <summary>
        /// Fields listed here show only the header row and never get per-date rows, both at first
        /// build and after split mode finishes.
        /// </summary>
        private static readonly string[] NoDeliveryInfoFields = new[]
        {
            "combined_net_amount__v",
            "combined_discount__v",
        };

        public OrderLineSplitDeliveryDiscountGenericPageField(DescribeFieldConfig describeControl)
            : base(describeControl)
        {
            DisplayNone = false;
        }

        /// <summary>
        /// Holds the header and delivery rows; kept so SplitModeFinished can append rows to the
        /// same grid.
        /// </summary>
        private Grid _mainGrid;
        /// <summary>
        /// Set through the ExtPanel property, which also moves the SplitModeFinished subscription.
        /// </summary>
        private ExtPanel _extPanel;
        internal override FrameworkElement CreateControlInstance()
        {
            VMOrderLine orderLine = GetDataContext() as VMOrderLine;

            // A line that fails the checks gets no control at all, not an empty grid.
            if (!ShouldBuildControl())
            {
                return null;
            }

            // The grid is returned even with no delivery dates, empty, so SplitModeFinished can
            // later add the header and rows into it.
            _mainGrid = new Grid();
            int rowIndex = 0;

            // When SplitMode is on, show Editable Splitted Delivery Discount fields
            if (orderLine.Parent.DeliveryDates.Count > 0)
            {
                // The header takes row 0 and delivery rows take rows 1 to n in date order, so with
                // two dates the grid has three rows.
                FrameworkElement headerItem = BuildHeaderItem();
                _mainGrid.Children.Add(headerItem);
                _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(headerItem, rowIndex++);

                MDefnField field = VMField.DescribeControl.DefnField;
                if (!NoDeliveryInfoFields.Contains(field.Name))
                {
                    for (int i = 0; i < orderLine.Parent.DeliveryDates.Count; i++)
                    {
                        // Index i is both the position of the delivery date and the position in
                        // SplitDeliveryDiscountDetails, so rows are built in date order.
                        var splitFieldItem = BuildDeliveryInfo(i);
                        if (splitFieldItem != null)
                        {
                            _mainGrid.Children.Add(splitFieldItem);
                            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            Grid.SetRow(splitFieldItem, rowIndex++);
                        }
                    }
                }
            }
            return _mainGrid;
        }

        public ExtPanel ExtPanel
        {
            get
            {
                return _extPanel;
            }
            // Unsubscribes from the old panel before subscribing to the new one so a panel swap
            // leaves one handler; assigning the same panel does nothing, and null just detaches.
            set
            {
                if (_extPanel != value)
                {
                    if (_extPanel != null)
                    {
                        _extPanel.SplitModeFinished -= SplitModeFinished;
                    }
                    _extPanel = value;
                    if (_extPanel != null)
                    {
                        _extPanel.SplitModeFinished += SplitModeFinished;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the split layout applies; used both when building and when split mode
        /// finishes, so the two paths agree.
        /// </summary>
        private bool ShouldBuildControl()
        {
            VMOrderLine orderLine = GetDataContext() as VMOrderLine;
            // The checks run in order and the first match returns false: no order line or parent,
            // a delivery order, delivery discount rules disabled, a bundle-pack line in either
            // form, or a fixed-kit product.
            if (orderLine == null || orderLine.Parent == null) return false;

            // There are rules that actually not use for Product lines.
            // We should not allow enable Splitting the rule into multiple deliveries.

            // Skip for Delivery Orders
            if (orderLine.Parent.Order.delivery_order__v)
            {
                return false;
            }

            // Skip for orders that Order Discount Rules are disabled.
            if (!MOrder.AreDeliveryDiscountRulesEnabled())
            {
                return false;
            }

            // Skip for Bundle Pack or Fixed Kit Lines
            if (orderLine.IsBundlePack)
            {
                return false;
            }
            if (orderLine is VMBundlePackOrderLine)
            {
                return false;
            }
            if (orderLine.Product.IsFixedKit())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the header row from the base field control, read-only and on the split-mode
        /// background, so the line's own value sits above the per-date rows.
        /// </summary>
        private FrameworkElement BuildHeaderItem()
        {
            Border headerBorder = new Border();
            SolidColorBrush formattedBackgroundBrush = Application.Current.Resources["SplitModeBackground"] as SolidColorBrush;
            headerBorder.Background = formattedBackgroundBrush;

            FrameworkElement headerField = base.CreateControlInstance() as ExtField;
            if (headerField == null)
            {
                // With no ExtField the header is an empty border, which keeps the header row in
                // place for the callers.
                return headerBorder;
            }
            ((ExtField)headerField).DataSetting.DefaultBackgroundBrush = formattedBackgroundBrush;
            headerBorder.Child = headerField;
            ((ExtField)headerField).IsReadOnly = true;

            return headerBorder;
        }

        /// <summary>
        /// Builds the row for one delivery date index: a numeric field bound to the line's detail
        /// object for that date, labelled with the date and a per-field secondary label.
        /// </summary>
        private FrameworkElement BuildDeliveryInfo(int index)
        {
            VMOrderLine orderLine = GetDataContext() as VMOrderLine;

            DeliveryDate date = orderLine.Parent.DeliveryDates[index];

            // Details are appended only when index equals the current count, so calling in date
            // order grows the list by one per date, while an existing entry is reused for a row
            // built again.
            if (orderLine.SplitDeliveryDiscountDetails.Count == index)
            {
                orderLine.SplitDeliveryDiscountDetails.Add(new VMDeliveryDiscountDetails(orderLine, date));
            }


            Border border = new Border();

            SolidColorBrush formattedBackgroundBrush = Application.Current.Resources["SplitModeBackground"] as SolidColorBrush;
            border.Background = formattedBackgroundBrush;

            MDefnField field = VMField.DescribeControl.DefnField;

            // A separate field definition copies the numeric settings of the real one; the index
            // suffix gives each row a distinct name, e.g. delivery_net_price__v with index 1
            // becomes delivery_net_price__v1.
            DescribeFieldConfig dfc = new DescribeFieldConfig(new MDefnField
            {
                Name = field.Name + index,
                Scale = field.Scale,
                Type = field.Type,
                IsCustom = true,
                MaxValue = field.MaxValue,
                MinValue = field.MinValue,
                FormatMask = field.FormatMask,
                Label = string.Empty,
            }, null, null)
            {
                // Per-date values cannot be entered as negative.
                AllowNegativeNumber = false,
            };

            string secondaryLabel = string.Empty;

            // Each delivery field maps to a property of the detail object and a label path;
            // everything except the line, brand and group discounts is read-only.
            switch (field.Name)
            {
                case "delivery_discounted_quantity__v":
                    {
                        dfc.DescribeField.BindProperty = "DeliveryQuantity";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.DeliveryQuantityLabel";
                        break;
                    }
                case "delivery_line_discount_rule__v":
                    {
                        dfc.DescribeField.BindProperty = "ProductDiscountRule";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.ProductDiscountRuleLabel";
                        break;
                    }
                case "delivery_brand_discount_rule__v":
                    {
                        dfc.DescribeField.BindProperty = "BrandDiscountRule";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.BrandDiscountRuleLabel";
                        break;
                    }
                case "delivery_group_discount_rule__v":
                    {
                        dfc.DescribeField.BindProperty = "GroupDiscountRule";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.GroupDiscountRuleLabel";
                        break;
                    }
                case "total_delivery_discount__v":
                    {
                        dfc.DescribeField.BindProperty = "TotalDiscount";
                        secondaryLabel = "DeliveryDate.TotalDiscountLabel";
                        dfc.ReadOnly = true;
                        break;
                    }
                case "delivery_net_price__v":
                    {
                        dfc.DescribeField.BindProperty = "NetPrice";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.NetPriceLabel";
                        break;
                    }
                case "delivery_list_amount__v":
                    {
                        dfc.DescribeField.BindProperty = "ListAmount";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.ListAmountLabel";
                        break;
                    }
                case "delivery_net_amount__v":
                    {
                        dfc.DescribeField.BindProperty = "NetAmount";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.NetAmountLabel";
                        break;
                    }
                case "delivery_discount_value__v":
                    {
                        dfc.DescribeField.BindProperty = "DiscountAmount";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.DiscountValueLabel";
                        break;
                    }
                case "delivery_pricing_rules__v":
                    {
                        dfc.DescribeField.BindProperty = "AppliedRules";
                        dfc.ReadOnly = true;
                        secondaryLabel = "DeliveryDate.DeliveryPricingRulesLabel";
                        break;
                    }
                case "delivery_line_discount__v":
                    {
                        dfc.DescribeField.BindProperty = "ProductDiscountUI";

                        // The line discount stays editable unless the delivery date is locked.
                        dfc.ReadOnly = date.Locked;
                        secondaryLabel = "DeliveryDate.ProductDiscountLabel";
                        break;
                    }
                case "delivery_brand_discount__v":
                    {
                        dfc.DescribeField.BindProperty = "BrandDiscountUI";
                        // Brand and group discounts also need the line to have a brand or group;
                        // without one the row is read-only even on an unlocked date.
                        dfc.ReadOnly = date.Locked || orderLine.OrdBrand == null;
                        secondaryLabel = "DeliveryDate.BrandDiscountLabel";
                        break;
                    }
                case "delivery_group_discount__v":
                    {
                        dfc.DescribeField.BindProperty = "GroupDiscountUI";
                        dfc.ReadOnly = date.Locked || orderLine.OrdGroup == null;
                        secondaryLabel = "DeliveryDate.GroupDiscountLabel";
                        break;
                    }
            }

            // The row field gets the same parent config and page parent as this field, so it sits
            // under the same parent.
            dfc.Parent = VMField.DescribeControl.Parent;
            TortenexNumericField vpf = new TortenexNumericField(dfc)
            {
                DataEntryField = true,
                Parent = Parent
            };
            // Label and control widths both take this field's ControlWidth, so every row uses the
            // same width.
            vpf.LabelWidth = vpf.ControlWidth = ControlWidth;
            vpf.SkipRequired = true;
            // Hands the converter this field's VMField and the order line, not the per-row
            // definition.
            vpf.PageFieldBinding.ConverterParameter = new SeltaVo.View.Converter.VMSourceToViewTargetParameter()
            {
                VMField = VMField,
                VMObject = GetDataContext()
            };
            var fe = vpf.CreateControlInstance();

            ExtField extField = fe as ExtField;
            if (extField != null)
            {
                extField.DataSetting.AllowSpiltErrorIcon = false;
                extField.DataSetting.DefaultBackgroundBrush = formattedBackgroundBrush;

                // Both labels are bound by path without a source, so they resolve against the
                // DataContext set below, the detail object for this date: the main label shows its
                // DeliveryDate.DateString and the secondary label the path chosen in the switch.
                var labelBinding = new Microsoft.UI.Xaml.Data.Binding()
                {
                    Path = new PropertyPath("DeliveryDate.DateString"),
                    Mode = BindingMode.OneWay
                };

                var secondaryLabelBinding = new Microsoft.UI.Xaml.Data.Binding()
                {
                    Path = new PropertyPath(secondaryLabel),
                    Mode = BindingMode.OneWay
                };

                extField.SetBinding(ExtField.LabelProperty, labelBinding);
                extField.SetBinding(ExtField.SecondaryLabelProperty, secondaryLabelBinding);
                // The per-date detail object becomes the context of the row in place of the order
                // line.
                extField.DataContext = orderLine.SplitDeliveryDiscountDetails[index];
            }

            border.Child = fe;

            return border;
        }

        /// <summary>
        /// Handler for the panel's SplitModeFinished event; appends rows for delivery dates that
        /// have no row yet, without touching rows already built.
        /// </summary>
        private void SplitModeFinished(object sender, System.EventArgs e)
        {
            if (!ShouldBuildControl())
            {
                return;
            }

            VMOrderLine orderLine = (GetDataContext() as VMOrderLine);
            VMOrder NewOrder = orderLine.Parent;
            if (NewOrder.DeliveryDates.Count > 0)
            {
                // The first build leaves the grid empty when there were no delivery dates, so an
                // empty grid gets its header first, at row 0.
                if (_mainGrid.Children.Count == 0)
                {
                    FrameworkElement headerItem = BuildHeaderItem();
                    _mainGrid.Children.Add(headerItem);
                    _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(headerItem, 0);
                }

                MDefnField field = VMField.DescribeControl.DefnField;
                if (!NoDeliveryInfoFields.Contains(field.Name))
                {
                    // The header is child 0, so Children.Count - 1 is the number of date rows
                    // already built and thus the first missing date index; e.g. header plus two
                    // rows with three dates starts at i = 2 and adds one row.
                    for (int i = _mainGrid.Children.Count - 1; i < NewOrder.DeliveryDates.Count; i++)
                    {
                        var splitFieldItem = BuildDeliveryInfo(i);
                        if (splitFieldItem != null)
                        {
                            // The row index equals the child count before adding, keeping rows
                            // contiguous after the header: in the example above the new row lands
                            // at row 3.
                            int index = _mainGrid.Children.Count;
                            _mainGrid.Children.Add(splitFieldItem);
                            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            Grid.SetRow(splitFieldItem, index);
                            // The new split discount row is added after the page has processed control infomation , which means previous layout state is not correct , so process info again.
                            // there are some placeholder element in grid rows that could be InlineAlert , need preload this row to map.
                            List<UIElement> siblingList = _extPanel.mapParentChild[_mainGrid];
                            // mapChild is pointed at the grid's entry in mapParentChild before
                            // ProcessControlInfo processes the new row, and afterwards the last
                            // entry of that list, if any, is mapped back to _mainGrid in
                            // mapChildParent.
                            _extPanel.mapChild = siblingList;
                            _extPanel.ProcessControlInfo(splitFieldItem, false);
                            if (siblingList.Count - 1 >= 0)
                            {
                                _extPanel.mapChildParent[siblingList[siblingList.Count - 1]] = _mainGrid;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigning null through the property detaches the SplitModeFinished handler before the
        /// grid reference is dropped.
        /// </summary>
        public override void Cleanup()
        {
            ExtPanel = null;
            _mainGrid = null;
            base.Cleanup();
        }
    }
}
