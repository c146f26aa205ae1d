/*
 * Sets up the split-delivery view of an order. It resets each line's remaining quantities, loads
 * the child delivery orders, and builds one DeliveryDate per delivery order, copying each
 * delivery's stored line quantities and discounts onto the matching view-model lines.
 * InitializeDeliveryDetails drives the sequence. The address, payer and wholesaler lookup lists
 * must be filled before InitDeliveryDates runs, because it resolves delivery order ids against
 * them. Writes through a line's delivery indexer are bracketed by setting DeliveryChangeFromCalc
 * to true and back to false. InInitDeliveryDates is true while the dates are being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder
    {
 
        /// <summary>
        /// Runs the full setup in a fixed order: ship address list, per-line reset, lookup lists,
        /// delivery order load, the pricing helpers and discount rules, then the delivery dates.
        /// The collection-changed handler is attached last.
        /// </summary>
        internal void InitializeDeliveryDetails()
        {
            // The match is by id, so the order's ship address is added at the front only when no
            // entry with the same id is already listed.
            if (ShipAddresses.FirstOrDefault(x => x.id == _shipAddress.id) == null)
            {
                ShipAddresses.Insert(0, _shipAddress);
            }

            // AddressNone is inserted at index 0 after the order's address, so the list begins
            // with AddressNone and then that address.
            if (!ShipAddresses.Contains(MAddress.AddressNone))
            {
                ShipAddresses.Insert(0, MAddress.AddressNone);
            }

            foreach (VMOrderLine order_line in SafeOrderLines)
            {
                // Each line starts with its full deliverable amount, ordered quantity plus free
                // goods (for example 10 + 2 = 12). Remaining starts at that same total before any
                // delivery splits are read.
                order_line.OrderLine.delivery_quantity__v = order_line.OrderLine.LineQuantity + order_line.OrderLine.free_goods__v;
                order_line.Remaining = order_line.OrderLine.delivery_quantity__v;

                // With manual free goods splitting enabled, the remaining free goods and rule
                // values are left as they were rather than copied from the line.
                if(!IsSplitManualFreeGoodsEnabled)
                {
                    order_line.RemainingFreeGoods = order_line.OrderLine.free_goods__v;
                    order_line.RemainingFreeGoodsRule = order_line.OrderLine.free_goods_rule__v;
                }   

                order_line.InDeliverySplit = true;
            }

            InitCampaigns();
            InitWholeSalers();
            InitContracts();
            InitAccountPayerFields();
            InitProducts();

            // Delivery orders must be loaded before InitDeliveryDates, which walks DeliveryOrders
            // by index.
            LoadDeliveryOrders();
            

            ProductSearch = new OrderProductSearch(this);
            Rules = new RulesForOrder(this);
            RuleEngine = new PricingRuleEngine(this);

            // Discount rules are initialized before the delivery dates, which add delivery
            // discount details to the lines.
            Rules.InitDiscountRules();

            InitDeliveryDates();

            OldSplitDeliveryDates.CollectionChanged += OldSplitDeliveryDates_CollectionChanged;
        }

        /// <summary>
        /// Set back to false only when InitDeliveryDates finishes normally.
        /// </summary>
        internal bool InInitDeliveryDates { get; private set; }

        /// <summary>
        /// Each delivery order index i is tied to DeliveryDates[i], to the line indexer
        /// order_line[i] and to SplitFreeGoods[i]. Indexes that already have a date are skipped.
        /// With 3 delivery orders and 1 existing date, only i = 1 and i = 2 are built, and each new
        /// date is appended at index i.
        /// </summary>
        internal void InitDeliveryDates()
        {
            InInitDeliveryDates = true;
            for (int i = 0; i < DeliveryOrders.Count; i++)
            {
                if (DeliveryDates.Count <= i)
                {
                    MOrder deliveryOrder = DeliveryOrders[i];
                    // A date is locked when its delivery order is not editable.
                    DeliveryDate dd = new DeliveryDate
                    {
                        Date = deliveryOrder.delivery_date__v,
                        DeliveryOrderId = DeliveryOrders[i].id,
                        Locked = !deliveryOrder.IsEditable()
                    };

                    // New split mode resolves the payer, and then either the partner wholesaler
                    // and partner location or the ship address and wholesaler. It also copies the
                    // stored totals and delivery discount figures onto the date.
                    if (MOrder.NewSplitModeEnabled())
                    {
                        dd.Payer = Payers.FirstOrDefault(x => x.id == deliveryOrder.payer__v);
                        if (MOrder.UsingAccountPartnerForSplit())
                        {
                            dd.PartnerWholesaler = PartnerWholeSalers.FirstOrDefault(x => x.id == deliveryOrder.wholesaler_account_partner__v);
                            dd.PartnerAddress = PartnerDeliveryLocations.FirstOrDefault(x => x.id == deliveryOrder.delivery_location__v);
                        }
                        else
                        {
                            dd.Address = ShipAddresses.FirstOrDefault(x => x.id == deliveryOrder.ship_to_address__v);

                            // An unresolved or AddressNone address is replaced by
                            // CustomShippingAddress only when the address built from the delivery
                            // order's ship_* text fields compares equal to it. Otherwise the date
                            // keeps null or AddressNone.
                            if(dd.Address == null || dd.Address == MAddress.AddressNone)
                            {
                                if (UseCustomShipAddress && CustomShippingAddress != null)
                                {
                                    var inputAddress = new MAddress
                                    {
                                        name__v = deliveryOrder.ship_address_line_1__v,
                                        street_address_2_cda__v = deliveryOrder.ship_address_line_2__v,
                                        city_cda__v = deliveryOrder.ship_city__v,
                                        state_province__v = deliveryOrder.ship_state__v,
                                        postal_code_cda__v = deliveryOrder.ship_postal_code__v,
                                        zip_4__v = deliveryOrder.ship_postal_code_4__v,
                                        country__v = deliveryOrder.ship_country__v
                                    };

                                    if (inputAddress.CompareTo(CustomShippingAddress) == 0)
                                    {
                                        dd.Address = CustomShippingAddress;
                                    }
                                }
                            }

                            dd.WholeSaler = WholeSalers.FirstOrDefault(x => x.id == deliveryOrder.wholesaler__v);
                        }

                        // These figures are taken as stored on the delivery order and are not
                        // recalculated here.
                        dd.DeliveryQuantity = deliveryOrder.order_total_quantity__v;
                        dd.DeliveryFreeGoods = deliveryOrder.order_free_goods__v;
                        dd.DeliveryListPrice = deliveryOrder.order_list_amount__v;
                        dd.DeliveryNetPrice = deliveryOrder.order_net_amount__v;
                        dd.HasDeliveryDiscountsApplied = deliveryOrder.delivery_discount_applied__v;
                        dd.DeliveryDiscountQty = deliveryOrder.delivery_discounted_quantity__v;
                        dd.DeliveryDiscountListAmount = deliveryOrder.order_delivery_list_amount__v;
                        dd.DeliveryDiscountNetAmount = deliveryOrder.order_delivery_net_amount__v;
                        dd.DeliveryDiscountValue = deliveryOrder.order_delivery_discount_value__v;
                        dd.DeliveryDiscount = deliveryOrder.order_delivery_discount__v;
                        dd.DeliveryDiscountCombinedNetAmount = deliveryOrder.order_combined_net_amount__v;
                        dd.DeliveryDiscountCombinedTotalDiscount = deliveryOrder.order_combined_total_discount__v;
                    }
                    else
                    {
                        // Legacy mode resolves only the address, payer and wholesaler, with the
                        // same custom-address fallback. No totals or discount values are copied.
                        dd.Address = ShipAddresses.FirstOrDefault(x => x.id == deliveryOrder.ship_to_address__v);
                        dd.Payer = Payers.FirstOrDefault(x => x.id == deliveryOrder.payer__v);
                        dd.WholeSaler = WholeSalers.FirstOrDefault(x => x.id == deliveryOrder.wholesaler__v);

                        if (dd.Address == null || dd.Address == MAddress.AddressNone)
                        {
                            if (UseCustomShipAddress && CustomShippingAddress != null)
                            {
                                var inputAddress = new MAddress
                                {
                                    name__v = deliveryOrder.ship_address_line_1__v,
                                    street_address_2_cda__v = deliveryOrder.ship_address_line_2__v,
                                    city_cda__v = deliveryOrder.ship_city__v,
                                    state_province__v = deliveryOrder.ship_state__v,
                                    postal_code_cda__v = deliveryOrder.ship_postal_code__v,
                                    zip_4__v = deliveryOrder.ship_postal_code_4__v,
                                    country__v = deliveryOrder.ship_country__v
                                };

                                if (inputAddress.CompareTo(CustomShippingAddress) == 0)
                                {
                                    dd.Address = CustomShippingAddress;
                                }
                            }
                        }
                    }

                    // The date is added before the line passes below, which reference it through
                    // dd and index i.
                    DeliveryDates.Add(dd);

                    //Update existing order lines
                    var updateBundles = false;
                    // First pass covers only attached bundle lines. Their delivery quantity is
                    // taken from quantity_from_pack__v, and the view-model line is matched by
                    // product id plus bundle pack name.
                    foreach (SObject so in deliveryOrder.GetChild("order_lines__vr"))
                    {
                        MOrderLine order_line = so as MOrderLine;

                        if (order_line != null && order_line.IsAttachedBundleLine)
                        {
                            order_line.delivery_quantity__v = order_line.quantity_from_pack__v;

                            VMOrderLine vmOrderLine = SafeOrderLines.FirstOrDefault(x => x.Product.Product.id == order_line.product__v &&
                                                                                x.OrderLine.bundle_pack_name__v == order_line.bundle_pack_name__v);
                            if(vmOrderLine != null)
                            {
                                updateBundles = true;
                                vmOrderLine.DeliveryChangeFromCalc = true;

                                if (MOrder.AreDeliveryDiscountRulesEnabled())
                                {
                                    // One discount detail is appended per matched bundle line per
                                    // delivery, so its position follows the order in which
                                    // deliveries are built.
                                    vmOrderLine.SplitDeliveryDiscountDetails.Add(new VMDeliveryDiscountDetails(vmOrderLine, dd));
                                }

                                if (IsSplitManualFreeGoodsEnabled && !order_line.IsAttachedBundleLine)
                                {
                                    vmOrderLine[i] = order_line.LineQuantity;
                                    vmOrderLine.SplitFreeGoods[i] = order_line.free_goods__v;
                                }
                                else
                                {
                                    vmOrderLine[i] = order_line.delivery_quantity__v;
                                }

                                vmOrderLine.DeliveryChangeFromCalc = false;

                                // A bundle pack line's quantity for delivery i is derived only
                                // while it is still 0 and the pack lists this product. The first
                                // matching product therefore sets it, and later products leave it
                                // unchanged.
                                VMBundlePackOrderLine bundleLine = BundlePackLines.FirstOrDefault(x => x.BundleGroup.Product.id == order_line.bundle_pack_name__v);
                                
                                if(bundleLine != null && bundleLine[i] == 0 && bundleLine.BundleGroup.BundleItems.ContainsKey(order_line.product__v))
                                {
                                    // The factor is the product's count per pack, multiplied by
                                    // DefaultOrderCount for kit items. For example, a delivery
                                    // quantity of 12 with factor 3 gives 4 packs; for a kit item
                                    // with DefaultOrderCount 2 the factor is 6, giving 2 packs.
                                    var factor = bundleLine.BundleGroup.BundleItems[order_line.product__v];
                                    
                                    if(vmOrderLine.Product.IsKitItem)
                                    {
                                        if(vmOrderLine.Product.DefaultOrderCount != null)
                                        {
                                            factor *= vmOrderLine.Product.DefaultOrderCount.Value;
                                        }
                                    }

                                    // A factor of 0 or less leaves the pack quantity at 0 and
                                    // avoids dividing by zero.
                                    if (factor > 0)
                                    {
                                        bundleLine.DeliveryChangeFromCalc = true;
                                        bundleLine[i] = order_line.delivery_quantity__v / factor;
                                        bundleLine.DeliveryChangeFromCalc = false;
                                    }
                                }
                            }
                        }
                    }

                    // The bundle descriptions are refreshed only when at least one attached bundle
                    // line matched a view-model line.
                    if (updateBundles)
                    {
                        UpdateBundleDeliveryInformation();
                    }

                    // Keyed by product id, so when a delivery has several non-bundle lines for one
                    // product, the last one read wins.
                    var deliveryLines = new Dictionary<string, MOrderLine>();

                    foreach (SObject so in deliveryOrder.GetChild("order_lines__vr"))
                    {
                        MOrderLine order_line = so as MOrderLine;

                        if (order_line != null && !order_line.IsAttachedBundleLine)
                        {
                            // The delivery quantity for each non-bundle line is reset to quantity
                            // plus free goods, mirroring the reset done in
                            // InitializeDeliveryDetails.
                            order_line.delivery_quantity__v = order_line.LineQuantity + order_line.free_goods__v;
                            deliveryLines[order_line.product__v] = order_line;
                        }
                    }



                    // Second pass covers every non-bundle-pack line. With delivery discount rules
                    // enabled, each line gets one detail entry for this delivery, filled from the
                    // matching delivery line when there is one and left at its defaults otherwise.
                    foreach (VMOrderLine order_line in SafeOrderLines)
                    {
                        if (!order_line.IsBundlePack)
                        {
                            order_line.DeliveryChangeFromCalc = true;

                            if (MOrder.AreDeliveryDiscountRulesEnabled())
                            {
                                VMDeliveryDiscountDetails dd_discounts = new VMDeliveryDiscountDetails(order_line, dd);

                                if (deliveryLines.ContainsKey(order_line.OrderLine.product__v))
                                {
                                    dd_discounts.DeliveryQuantity = deliveryLines[order_line.OrderLine.product__v].delivery_discounted_quantity__v;
                                    dd_discounts.ProductDiscount = deliveryLines[order_line.OrderLine.product__v].delivery_line_discount__v;
                                    dd_discounts.ProductDiscountRule = deliveryLines[order_line.OrderLine.product__v].delivery_line_discount_rule__v;
                                    dd_discounts.BrandDiscount = deliveryLines[order_line.OrderLine.product__v].delivery_brand_discount__v;
                                    dd_discounts.BrandDiscountRule = deliveryLines[order_line.OrderLine.product__v].delivery_brand_discount_rule__v;
                                    dd_discounts.GroupDiscount = deliveryLines[order_line.OrderLine.product__v].delivery_group_discount__v;
                                    dd_discounts.GroupDiscountRule = deliveryLines[order_line.OrderLine.product__v].delivery_group_discount_rule__v;
                                    dd_discounts.TotalDiscount = deliveryLines[order_line.OrderLine.product__v].total_delivery_discount__v;
                                    dd_discounts.NetPrice = deliveryLines[order_line.OrderLine.product__v].delivery_net_price__v;
                                    dd_discounts.ListAmount = deliveryLines[order_line.OrderLine.product__v].delivery_list_amount__v;
                                    dd_discounts.NetAmount = deliveryLines[order_line.OrderLine.product__v].delivery_net_amount__v;
                                    dd_discounts.DiscountAmount = deliveryLines[order_line.OrderLine.product__v].delivery_discount_value__v;
                                    dd_discounts.AppliedRules = deliveryLines[order_line.OrderLine.product__v].delivery_pricing_rules__v;
                                }

                                order_line.SplitDeliveryDiscountDetails.Add(dd_discounts);
                            }

                            // The amount already assigned to this delivery through bundle splits
                            // with Index i is subtracted. For example, 12 on the delivery line
                            // minus bundle splits summing 4 gives 8. A product missing from the
                            // delivery gets 0.
                            if (deliveryLines.ContainsKey(order_line.OrderLine.product__v))
                            {
                                // With manual free goods splitting, the quantity excludes free
                                // goods and the free goods go separately into SplitFreeGoods[i].
                                // Otherwise both are combined in one quantity.
                                if (IsSplitManualFreeGoodsEnabled)
                                {
                                    order_line[i] = deliveryLines[order_line.OrderLine.product__v].LineQuantity - order_line.BundleSplits.Where(x => x.Index == i).Sum(x => x.DeliveryQuantity);
                                    order_line.SplitFreeGoods[i] = deliveryLines[order_line.OrderLine.product__v].free_goods__v;
                                }
                                else
                                {
                                    order_line[i] = deliveryLines[order_line.OrderLine.product__v].delivery_quantity__v - order_line.BundleSplits.Where(x => x.Index == i).Sum(x => x.DeliveryQuantity);
                                }
                            }
                            else
                            {
                                order_line[i] = 0;
                            }

                            order_line.DeliveryChangeFromCalc = false;
                        }
                    }
                }
            }
            InInitDeliveryDates = false;
        }

        /// <summary>
        /// Does nothing unless enhanced bundle packs are supported. It refreshes the split quantity
        /// descriptions of every non-bundle-pack line. Passing updateInfo also recomputes split
        /// info and revalidates each line.
        /// </summary>
        internal void UpdateBundleDeliveryInformation(bool updateInfo = false)
        {
            if (EnhancedBundlePacksSupported)
            {
                foreach (VMOrderLine order_line in SafeOrderLines)
                {
                    if (!order_line.IsBundlePack)
                    {
                        order_line.DeliveryChangeFromCalc = true;
                        order_line.UpdateSplitQuantityDescriptions();

                        if (updateInfo)
                        {
                            order_line.UpdateSpltInfo();
                            order_line.ValidateLineOrderInfo(true);
                        }

                        order_line.DeliveryChangeFromCalc = false;
                    }
                }
            }
        }

        /// <summary>
        /// Results are cached in _deliveryOrders, so the query runs only while the cache is null.
        /// During a record type change the cache is replaced by an empty list and the method
        /// returns at the null check, leaving no delivery orders.
        /// </summary>
        internal void LoadDeliveryOrders()
        {
            if (RecordTypeChangeInProgress)
            {
                _deliveryOrders = new List<MOrder>();
            }

            if (_deliveryOrders != null)
            {
                return;
            }

            _deliveryOrders = new List<MOrder>();

            {
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "order__v";
                // The base field list is extended with every field from the object's describe
                // result when one is available. The HashSet drops duplicates.
                dataService.SelectFields = new HashSet<string>
                {
                    "id", "delivery_date__v", "ship_to_address__v", "ship_to_address_text__v",
                    "order_status__v", "lock__v",
                    "order_total_quantity__v", "order_net_amount__v", "order_list_amount__v",
                    "order_free_goods__v",
                    "delivery_location__v", "wholesaler__v", "wholesaler_account_partner__v", "payer__v",
                    "delivery_rank__v",
                    "delivery_discount_applied__v", "delivery_discounted_quantity__v",
                    "order_delivery_list_amount__v", "order_delivery_net_amount__v",
                    "order_delivery_discount_value__v", "order_delivery_discount__v",
                    "order_combined_net_amount__v", "order_combined_total_discount__v"
                };

                var orderDescribe = MetadataProvider.GetDescribeObjectResult("order__v");
                if (orderDescribe != null)
                {
                    foreach (var field in orderDescribe.Fields)
                    {
                        dataService.SelectFields.Add(field.Name);
                    }
                }

                // Children are matched on the order id, and also on its mobile id when one is set.
                // Voided deliveries are excluded, and both ids are quote-escaped before being
                // placed in the clause.
                if (string.IsNullOrEmpty(_order.mobile_id__v))
                {
                    dataService.WhereClause = $"parent_order__v = '{EscapeWhereValue(_order.id)}' and order_status__v != 'voided__v'";
                }
                else
                {
                    dataService.WhereClause = $"(parent_order__v = '{EscapeWhereValue(_order.id)}' or parent_order__v = '{EscapeWhereValue(_order.mobile_id__v)}') and order_status__v != 'voided__v'";
                }

                var ds_child = DataServiceFactory.GetInstance();
                ds_child.ObjectName = "order_line__v";
                ds_child.SelectFields = new HashSet<string>
                {
                    "product__v", "quantity__v", 
                    "free_goods__v", "free_goods_rule__v",
                    "delivery_quantity__v"
                };

                var lineDescribe = MetadataProvider.GetDescribeObjectResult("order_line__v");
                if (lineDescribe != null)
                {
                    foreach (var field in lineDescribe.Fields)
                    {
                        ds_child.SelectFields.Add(field.Name);
                    }
                }

                // The lines are fetched under the order_lines__vr relationship, which
                // InitDeliveryDates reads back with GetChild.
                dataService.AddChild("order_lines__vr", ds_child);

                dataService.Execute();

                foreach (SObject order in dataService.GetSObjects())
                {
                    MOrder newOrder = order as MOrder;

                    // When _unlockDeliveryOrders is set, each loaded delivery's status is cleared
                    // to an empty string before it is cached.
                    if(_unlockDeliveryOrders && newOrder != null)
                    {
                        newOrder.order_status__v = string.Empty;
                    }

                    _deliveryOrders.Add(newOrder);
                }

                // Sorting by delivery date fixes the index i that InitDeliveryDates assigns to
                // each delivery.
                _deliveryOrders.Sort(MOrder.CompareByDeliveryDate);
            }
        }

        /// <summary>
        /// Doubles each single quote for use inside a quoted where value, so a'b becomes a''b. A
        /// null input returns null.
        /// </summary>
        private static string EscapeWhereValue(string value)
        {
            return value?.Replace("'", "''");
        }

        internal bool InSaveDelivery { get; set; }
    }
}
