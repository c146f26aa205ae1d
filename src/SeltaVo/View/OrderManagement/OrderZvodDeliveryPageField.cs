/*
 * Builds the label and the control of one order-page field, choosing its shape from the order's
 * flags and the view model's state. For an order that is not a delivery order, CreateControl shows
 * a split section bound to a new VMSplitHeader when the new split mode is on, and nothing
 * otherwise. For a delivery order in display state, CreateControl shows its delivery date as a
 * link to the parent order, and CreateLabel shows the delivery date label. For a master order
 * outside the new split mode, CreateLabel returns a two-column grid with one block of rows per
 * delivery order, and flags the field to span label and control. Cleanup releases the split header
 * model that CreateControl may have made.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.Controls.OrderManagement;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.NewSplitHeader;
using SeltaVo.ViewModel;

namespace SeltaVo.View.OrderManagement
{
    /// <summary>
    /// Custom page field for the order page.
    /// Displays the child delivery orders of a master order, the delivery date of a delivery order,
    /// or the split section in the new split mode.
    /// </summary>
    internal class OrderZvodDeliveryPageField : TortenexPageField
    {
        /// <summary>
        /// Assigned only when CreateControl builds the split section; otherwise it stays null,
        /// which is why Cleanup uses a null-conditional call.
        /// </summary>
        private VMSplitHeader _headerVM;
        /// <summary>
        /// Resolved from the service locator when the field is constructed; CreateLabel uses it for
        /// the order__v field definitions and the delivery control labels.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        public OrderZvodDeliveryPageField(DescribeFieldConfig descr) : base(descr)
        { }

        /// <summary>
        /// Returns the split section, the parent-order date link, or null; null is returned when
        /// there is no VMOrder or order, and for a delivery order that is not in display state.
        /// </summary>
        public override FrameworkElement CreateControl()
        {
            // The as cast gives null when the page's data context is not a VMOrder, and the check
            // below then returns null for that case as well as for a missing order.
            var vm = Parent.ParentPage.DataContext as VMOrder;

            if (vm?.Order == null)
                return null;
            
            if (vm.Order.delivery_order__v == false)
            {
                if (MOrder.NewSplitModeEnabled())
                {
                    // The second argument is true when the view model is not in edit mode or when
                    // ForSign is set; the model is kept in the field so Cleanup can release it.
                    _headerVM = new VMSplitHeader(vm, !vm.IsEditMode() || vm.ForSign);

                    // The negative top margin shifts the section 16 units upward.
                    return new NewSplitSectionView
                    {
                        Margin = new Thickness(0, -16, 0, 0),
                        DataContext = _headerVM
                    };
                }
                else
                    return null;
            }
            else if (vm.Order.delivery_order__v && vm.VMState == eObjectState.Display)
            {
                // This is a shaded box as wide as the parent's control column. It is returned even
                // when it stays empty, so a delivery order with no date or no parent id still
                // shows the box.
                var rectangle = new Border
                {
                    Background = Application.Current.Resources["ColorC"] as SolidColorBrush,
                    Padding = (Thickness) Application.Current.Resources["TextControlThemePadding"],
                    Width = Parent.ControlWidth
                };

                // Both values are needed: the date supplies the link text, and the parent id is
                // the navigation target.
                if (vm.Order.delivery_date__v.HasValue && string.IsNullOrEmpty(vm.Order.parent_order__v) == false)
                {
                    var parentOrderTap = new HyperlinkButton {Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style};    
                    // The "d" format is the short date pattern of LocalizationUtils.Culture.
                    parentOrderTap.Content = vm.Order.delivery_date__v.Value.ToString("d", LocalizationUtils.Culture);
                    parentOrderTap.Tapped += (s, arg) =>
                    {
                        // When the navigation parameters carry ParentCallReport, tapping goes back
                        // instead of opening the parent. It clears the history first, then returns
                        // to ReturnState if one is set, or else navigates back.
                        if (vm.Parameters.ContainsKey("ParentCallReport"))
                        {
                            vm.NavigationService.ClearHistory();
                            if (vm.ReturnState != null)
                                vm.NavigateBacktoReturnState();
                            else
                                vm.NavigateBack();
                        }
                        else
                        {
                            // Otherwise it builds a display-state view model for the parent order
                            // id, using this order's object type, and navigates to it.
                            vm.NavigationService.Navigate(
                                "order__v",
                                ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                                    vm.Order.parent_order__v,
                                    "order__v",
                                    vm.Order.object_type__v,
                                    eObjectState.Display,
                                    null));
                        }
                    };

                    rectangle.Child = parentOrderTap;
                }

                return rectangle;
            }

            return null;
        }

        /// <summary>
        /// Returns a label only in display state. A delivery order gets the delivery date label,
        /// and a master order outside the new split mode gets the delivery grid. Any other order
        /// gets null, and so does a delivery order whose delivery date field has no definition.
        /// </summary>
        public override FrameworkElement CreateLabel()
        {
            var vm = Parent.ParentPage.DataContext as VMOrder;
            if (vm?.Order == null)
                return null;

            if(vm.VMState != eObjectState.Display)
                return null;
                
            // This is looked up before the branches because both of them use its label. A null
            // definition means no label for a delivery order, and an empty prefix on the date rows
            // of the grid.
            var deliveryDate = _metadataProvider.GetFieldDefn("order__v", "delivery_date__v", true);
            if (vm.Order.delivery_order__v)
            {
                if (deliveryDate != null)
                    return new TextBlock { Style = Application.Current.Resources["FieldLabel"] as Style, Text = deliveryDate.Label };
            }
            else if (vm.Order.master_order__v && !MOrder.NewSplitModeEnabled())
            {   
                // A master order with no delivery orders gets no label at all.
                if (vm.DeliveryOrders.Count == 0)
                    return null;

                // The grid holds its own label and value columns, so the field is flagged to span
                // both areas.
                SpanLabelAndControl = true;

                var deliveryGrid = new Grid();
                // The column widths copy the parent's label and control widths so the grid's rows
                // line up with the page's other fields.
                deliveryGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(Parent.LabelWidth)});
                deliveryGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(Parent.ControlWidth)});

                // DescrPageControl must be a DescribeOrderPageConfig here; the as cast would give
                // null, and reading any of these flags would then throw.
                bool zvodHasDeliveryAddress = (vm.DescrPageControl as DescribeOrderPageConfig).HasDeliveryAddressControl;
                var shipTo = _metadataProvider.GetFieldDefn("order__v", "ship_to_address__v", true);
                var deliveryLocation = _metadataProvider.GetFieldDefn("order__v", "delivery_location__v", true);

                var orderTotalQuantity = _metadataProvider.GetFieldDefn("order__v", "order_total_quantity__v", true);
                var orderListAmount = _metadataProvider.GetFieldDefn("order__v", "order_list_amount__v", true);
                var orderNetAmount = _metadataProvider.GetFieldDefn("order__v", "order_net_amount__v", true);
                var orderFreeGoods = _metadataProvider.GetFieldDefn("order__v", "order_free_goods__v", true);

                // Each delivery row label comes from the control label for a delivery_* key. It
                // falls back to the matching order field's label, or to an empty string when that
                // field is undefined.
                var totalQuantityLabel = _metadataProvider.GetObjectControlLabel("delivery_total_quantity__v", "order__v", orderTotalQuantity?.Label ?? string.Empty);
                var listAmountLabel = _metadataProvider.GetObjectControlLabel("delivery_list_amount__v", "order__v", orderListAmount?.Label ?? string.Empty);
                var netAmountLabel = _metadataProvider.GetObjectControlLabel("delivery_net_amount__v", "order__v", orderNetAmount?.Label ?? string.Empty);
                var freeGoodsLabel = _metadataProvider.GetObjectControlLabel("delivery_free_goods__v", "order__v", orderFreeGoods?.Label ?? string.Empty);

                bool zvodHasDeliveryQuantity = (vm.DescrPageControl as DescribeOrderPageConfig).HasDeliveryQuantity;
                bool zvodHasDeliveryFree = (vm.DescrPageControl as DescribeOrderPageConfig).HasDeliveryFree;
                bool zvodHasDeliveryNetAmount = (vm.DescrPageControl as DescribeOrderPageConfig).HasDeliveryNetAmount;
                bool zvodHasDeliveryListAmount = (vm.DescrPageControl as DescribeOrderPageConfig).HasDeliveryListAmount;

                // For each delivery i, rows are appended in this order: the date, an optional
                // address or location row, then quantity, free goods, list amount and net amount,
                // then a separator except after the last delivery. Each child is placed at
                // RowDefinitions.Count - 1, which is the row just added. Example: two deliveries
                // with only quantity enabled give five rows: date 1, quantity 1, separator, date
                // 2, quantity 2.
                for (int i = 0; i < vm.DeliveryOrders.Count; i++)
                {
                    MOrder delivery = vm.DeliveryOrders[i];
                    deliveryGrid.RowDefinitions.Add(new RowDefinition());

                    // Labels get a 1-based number appended with no space, so a label X for i = 0
                    // reads X1.
                    TextBlock mLab = new TextBlock
                    {
                        Style = Application.Current.Resources["FieldLabel"] as Style, Text = (deliveryDate?.Label ?? string.Empty) + (i + 1), Margin = TortenexSection.LabelMargin
                    };
                    deliveryGrid.Children.Add(mLab);
                    Grid.SetRow(mLab, deliveryGrid.RowDefinitions.Count - 1);

                    // The date row is always added, even when the delivery has no date; in that
                    // case this box in column 1 stays empty.
                    Border rectangle = new Border
                    {
                        Background = Application.Current.Resources["ColorC"] as SolidColorBrush,
                        Padding = (Thickness) Application.Current.Resources["TextControlThemePadding"],
                        Margin = new Thickness(0, TortenexSection.Margin15, 0, TortenexSection.Margin15)
                    };

                    if (delivery.delivery_date__v.HasValue)
                    {
                        HyperlinkButton deliveryTap = new HyperlinkButton { Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style };
                        deliveryTap.Content = delivery.delivery_date__v.Value.ToString("d", LocalizationUtils.Culture);
                        // The lambda captures the delivery declared inside the loop, so each link
                        // opens its own delivery order and not the last one.
                        deliveryTap.Tapped += (s, arg) =>
                        {
                            vm.NavigationService.Navigate("order__v", 
                                ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(delivery.id, "order__v", vm.Order.object_type__v, eObjectState.Display, null));
                        };
                        rectangle.Child = deliveryTap;
                    }

                    deliveryGrid.Children.Add(rectangle);
                    Grid.SetRow(rectangle, deliveryGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(rectangle, 1);

                    // When account partners drive the split, the address row shows the matched
                    // partner delivery location's name, and the ship-to branch is skipped.
                    if (MOrder.UsingAccountPartnerForSplit())
                    {
                        if (zvodHasDeliveryAddress && deliveryLocation != null)
                        {
                            deliveryGrid.RowDefinitions.Add(new RowDefinition());

                            mLab = new TextBlock
                            {
                                Style = Application.Current.Resources["FieldLabel"] as Style, Text = deliveryLocation.Label + (i + 1), Margin = TortenexSection.LabelMargin
                            };
                            deliveryGrid.Children.Add(mLab);
                            Grid.SetRow(mLab, deliveryGrid.RowDefinitions.Count - 1);

                            // A delivery_location__v that matches no partner falls back to
                            // MAccountPartner.AccountNone, whose name is shown instead.
                            var matchingCustomer = vm.PartnerDeliveryLocations.FirstOrDefault(x => x.id == delivery.delivery_location__v) ??
                                           MAccountPartner.AccountNone;

                            TextBox mT = new TextBox
                            {
                                Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style,
                                Text = matchingCustomer.name__v,
                                Margin = new Thickness(0, TortenexSection.Margin15, 0, TortenexSection.Margin15)
                            };
                            deliveryGrid.Children.Add(mT);
                            Grid.SetRow(mT, deliveryGrid.RowDefinitions.Count - 1);
                            Grid.SetColumn(mT, 1);
                        }
                    }
                    else if(zvodHasDeliveryAddress && shipTo != null)
                    {
                        deliveryGrid.RowDefinitions.Add(new RowDefinition());

                        // The row shows the delivery's stored ship_to_address_text__v,
                        // unformatted.
                        mLab = new TextBlock { Style = Application.Current.Resources["FieldLabel"] as Style, Text = shipTo.Label + (i + 1), Margin = TortenexSection.LabelMargin };
                        deliveryGrid.Children.Add(mLab);
                        Grid.SetRow(mLab, deliveryGrid.RowDefinitions.Count - 1);

                        TextBox mT = new TextBox
                        {
                            Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style,
                            Text = delivery.ship_to_address_text__v,
                            Margin = new Thickness(0, TortenexSection.Margin15, 0, TortenexSection.Margin15)
                        };
                        deliveryGrid.Children.Add(mT);
                        Grid.SetRow(mT, deliveryGrid.RowDefinitions.Count - 1);
                        Grid.SetColumn(mT, 1);
                    }

                    if (zvodHasDeliveryQuantity && orderTotalQuantity != null)
                    {
                        deliveryGrid.RowDefinitions.Add(new RowDefinition());

                        mLab = new TextBlock
                        {
                            Style = Application.Current.Resources["FieldLabel"] as Style, Text = totalQuantityLabel + (i + 1), Margin = TortenexSection.LabelMargin
                        };
                        deliveryGrid.Children.Add(mLab);
                        Grid.SetRow(mLab, deliveryGrid.RowDefinitions.Count - 1);

                        // ConvertForView formats the raw value using the field definition and the
                        // delivery's culture. The result is read with as string, so a non-string
                        // result leaves the text null.
                        var quantityAsStr = VMSourceToViewTarget.ConvertForView(delivery.order_total_quantity__v, orderTotalQuantity, delivery.GetCultureInfo(), null, "order__v");

                        TextBox mT = new TextBox
                        {
                            Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style,
                            Text = quantityAsStr as string,
                            Margin = new Thickness(0, TortenexSection.Margin15, 0, TortenexSection.Margin15)
                        };
                        deliveryGrid.Children.Add(mT);
                        Grid.SetRow(mT, deliveryGrid.RowDefinitions.Count - 1);
                        Grid.SetColumn(mT, 1);
                    }

                    if (zvodHasDeliveryFree && orderFreeGoods != null)
                    {
                        deliveryGrid.RowDefinitions.Add(new RowDefinition());

                        mLab = new TextBlock
                        {
                            Style = Application.Current.Resources["FieldLabel"] as Style, Text = freeGoodsLabel + (i + 1), Margin = TortenexSection.LabelMargin
                        };
                        deliveryGrid.Children.Add(mLab);
                        Grid.SetRow(mLab, deliveryGrid.RowDefinitions.Count - 1);

                        // This uses the same conversion as the quantity row, with the free goods
                        // field definition.
                        var freeGoodsAsStr = VMSourceToViewTarget.ConvertForView(delivery.order_free_goods__v, orderFreeGoods, delivery.GetCultureInfo(), null, "order__v");
                        TextBox mT = new TextBox
                        {
                            Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style,
                            Text = freeGoodsAsStr as string,
                            Margin = new Thickness(0, TortenexSection.Margin15, 0, TortenexSection.Margin15)
                        };
                        deliveryGrid.Children.Add(mT);
                        Grid.SetRow(mT, deliveryGrid.RowDefinitions.Count - 1);
                        Grid.SetColumn(mT, 1);
                    }

                    if (zvodHasDeliveryListAmount && orderListAmount != null)
                    {
                        deliveryGrid.RowDefinitions.Add(new RowDefinition());

                        mLab = new TextBlock
                        {
                            Style = Application.Current.Resources["FieldLabel"] as Style, Text = listAmountLabel + (i + 1), Margin = TortenexSection.LabelMargin
                        };
                        deliveryGrid.Children.Add(mLab);
                        Grid.SetRow(mLab, deliveryGrid.RowDefinitions.Count - 1);

                        // This uses the same conversion, with the list amount field definition.
                        var listAsStr = VMSourceToViewTarget.ConvertForView(delivery.order_list_amount__v, orderListAmount, delivery.GetCultureInfo(), null, "order__v");
                        TextBox mT = new TextBox
                        {
                            Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style,
                            Text = listAsStr as string,
                            Margin = new Thickness(0, TortenexSection.Margin15, 0, TortenexSection.Margin15)
                        };
                        deliveryGrid.Children.Add(mT);
                        Grid.SetRow(mT, deliveryGrid.RowDefinitions.Count - 1);
                        Grid.SetColumn(mT, 1);
                    }
                    
                    if (zvodHasDeliveryNetAmount && orderNetAmount != null)
                    {
                        deliveryGrid.RowDefinitions.Add(new RowDefinition());

                        mLab = new TextBlock
                        {
                            Style = Application.Current.Resources["FieldLabel"] as Style, Text = netAmountLabel + (i + 1), Margin = TortenexSection.LabelMargin
                        };
                        deliveryGrid.Children.Add(mLab);
                        Grid.SetRow(mLab, deliveryGrid.RowDefinitions.Count - 1);

                        // This uses the same conversion, with the net amount field definition.
                        var netAsStr = VMSourceToViewTarget.ConvertForView(delivery.order_net_amount__v, orderNetAmount, delivery.GetCultureInfo(), null, "order__v");
                        TextBox mT = new TextBox
                        {
                            Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style,
                            Text = netAsStr as string,
                            Margin = new Thickness(0, TortenexSection.Margin15, 0, TortenexSection.Margin15)
                        };
                        deliveryGrid.Children.Add(mT);
                        Grid.SetRow(mT, deliveryGrid.RowDefinitions.Count - 1);
                        Grid.SetColumn(mT, 1);
                    }

                    // Separators go only between deliveries. With one delivery there is none, and
                    // with three there is one after the first and one after the second.
                    if (vm.DeliveryOrders.Count > 1 && i != vm.DeliveryOrders.Count - 1)
                    {
                        deliveryGrid.RowDefinitions.Add(new RowDefinition());
                        Border sep = new Border
                        {
                            BorderThickness = new Thickness(1),
                            BorderBrush = Application.Current.Resources["ColorE"] as SolidColorBrush
                        };

                        deliveryGrid.Children.Add(sep);
                        // The separator spans both the label and value columns.
                        Grid.SetColumnSpan(sep, 2);
                        Grid.SetRow(sep, deliveryGrid.RowDefinitions.Count - 1);
                    }
                }

                return deliveryGrid;
            }

            return null;
        }

        /// <summary>
        /// The base cleanup runs first, then the split header model is released if CreateControl
        /// made one.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _headerVM?.Cleanup();
        }
    }
}
