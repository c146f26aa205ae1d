/*
 * Splits the current order into separate delivery orders, one for each unlocked delivery date, and
 * writes them all in a single SQLite transaction. It first marks the order as a master in the
 * database. Earlier delivery orders that can still be edited are soft-deleted, and the quantities
 * already held by locked ones are subtracted from the master lines. The same _order object and its
 * line view models are then reused for each date: a fresh id is given, header fields and discounts
 * are copied from that DeliveryDates entry, and each line's split quantity and free goods are
 * assigned before the save. Free goods are handed out in the order of
 * GetDeliveryDateFreeGoodOrder, because running Remaining counters on the lines are drawn down
 * from one delivery to the next. If every step succeeds the transaction commits; otherwise it
 * rolls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.BusinessRule;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Service;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.OrderManagement.OrderLine;


namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        #region PUBLIC METHODS

        #region SAVE
        /// <summary>
        /// Returns the flag that decided the transaction outcome: true when it was committed, false
        /// when a save failed or a SQLiteException rolled it back. Any other exception also rolls
        /// back and is then rethrown to the caller.
        /// </summary>
        private bool SaveDeliveryOrders()
        {
            // Stays set for the whole split and is cleared just before the method returns.
            InSaveDelivery = true;
            if (MOrder.NewSplitModeEnabled())
            {
                // In new split mode each master line's running counters are rebuilt from its full
                // quantities before splitting. For example, LineQuantity 10 with free_goods__v 2
                // gives delivery_quantity__v and Remaining of 12 and RemainingFreeGoods of 2.
                // Bundle packs and lines listed in _deliveryskipMe keep the values they already
                // have.
                foreach (VMOrderLine orderLine in SafeOrderLines)
                {
                    if (!orderLine.IsBundlePack && !_deliveryskipMe.Contains(orderLine.OrderLine.id))
                    {
                        // Reset the master line, it'll get put back as it splits
                        orderLine.OrderLine.delivery_quantity__v = orderLine.OrderLine.LineQuantity + orderLine.OrderLine.free_goods__v;
                        orderLine.Remaining = orderLine.OrderLine.delivery_quantity__v;
                        orderLine.RemainingFreeGoods = orderLine.OrderLine.free_goods__v;
                        orderLine.RemainingFreeGoodsRule = orderLine.OrderLine.free_goods_rule__v;
                    }
                }
            }

            bool result = true;

            // The code below reads NewSplitFieldFlags and HasDeliveryAddressControl from this
            // cast, so DescrPageControl is expected to be a DescribeOrderPageConfig here.
            DescribeOrderPageConfig conf = DescrPageControl as DescribeOrderPageConfig;

            // These original values are the fallbacks used later when a delivery date has no value
            // of its own. When the field is flagged for new split, the fallback is blanked, so a
            // date without its own choice saves an empty value instead of inheriting the master
            // order's value.
            string originalDeliverylocation = _order.delivery_location__v;
            if (conf.NewSplitFieldFlags.Contains("delivery_address__v")) originalDeliverylocation = string.Empty;

            string originalDeliveryWholeSaler = _order.wholesaler_account_partner__v;
            if (conf.NewSplitFieldFlags.Contains("delivery_wholesaler__v")) originalDeliveryWholeSaler = string.Empty;

            string originalPayer = _order.payer__v;
            if (conf.NewSplitFieldFlags.Contains("payer__v")) originalPayer = string.Empty;

            string originalWholeSaler = _order.wholesaler__v;
            // The wholesaler and ship-to address fallbacks are dropped whenever the metadata
            // provider returns a field definition for them on order__v.
            if (ServiceLocator.Current.GetInstance<IMetadataProvider>().GetFieldDefn("order__v", "wholesaler__v", true) != null)
                originalWholeSaler = string.Empty;

            var originalAddress = _shipAddress;
            if (ServiceLocator.Current.GetInstance<IMetadataProvider>().GetFieldDefn("order__v", "ship_to_address__v", true) != null)
                originalAddress = null;

            // All reads and writes below go through this one connection, so the master update, the
            // deletions and every delivery save commit or roll back together.
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;
            // The id is captured now because _order.SetNewId replaces _order.id once per delivery,
            // and it is written back to Model.id after the transaction.
            var orderId = _order.id;

            // The list holds the same navigation state objects as the history. Reassigning ModelId
            // later in the loop therefore changes the entries the navigation service keeps.
            List<TortenexNavigationState> navigationHistory = new List<TortenexNavigationState>();
            navigationHistory.AddRange(NavigationService.History.ToArray());

            using (conn.Lock(true))
            {
                try
                {
                    conn.BeginTransaction();

                    // On the first split the order is flagged as a master, both in memory and
                    // directly in its database row through raw SQL.
                    if (_order.master_order__v == false)
                    {
                        _order.master_order__v = true;
                        _order.IsChanged_vod = true;

                        ///
                        /// Update master_order__v column on order table
                        ///
                        SQLiteCommand command = conn.CreateCommand();

                        // The row is matched on either id or mobile_id__v only when the id is
                        // longer than 20 characters and the mobile_id__v column exists. The id is
                        // bound once for each placeholder. UploadTimeStamp is written as one year
                        // after the current time.
                        if (_order != null && !string.IsNullOrEmpty(_order.id) && _order.id.Length > 20
                            && MetadataProvider.DoesFieldExist("order__v", "mobile_id__v"))
                        {
                            command.CommandText =
                                  "update order__v set master_order__v = 'true', IsChanged_vod = 'true',"
                                  + "UploadTimeStamp = '"
                                  + LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1))
                                  + "' where id = ? or mobile_id__v = ?";
                            command.Bind(_order.id);
                            command.Bind(_order.id);
                        }
                        else
                        {
                            command.CommandText =
                                  "update order__v set master_order__v = 'true', IsChanged_vod = 'true',"
                                  + "UploadTimeStamp = '"
                                  + LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1))
                                  + "' where id = ?";
                            command.Bind(_order.id);
                        }

                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        // An order that is already a master only gets its change flag and
                        // UploadTimeStamp refreshed in old split mode. In new split mode the
                        // database is not touched at this step.
                        if (MOrder.NewSplitModeEnabled() == false)
                        {
                            _order.IsChanged_vod = true;

                            ///
                            /// Update change order columns on order table
                            ///
                            SQLiteCommand command = conn.CreateCommand();

                            if (_order != null && !string.IsNullOrEmpty(_order.id) && _order.id.Length > 20
                                && MetadataProvider.DoesFieldExist("order__v", "mobile_id__v"))
                            {
                                command.CommandText = "update order__v set IsChanged_vod = 'true',"
                                      + "UploadTimeStamp = '"
                                      + LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1))
                                      + "' where id = ? or mobile_id__v = ?";
                                command.Bind(_order.id);
                                command.Bind(_order.id);
                            }
                            else
                            {
                                command.CommandText = "update order__v set IsChanged_vod = 'true',"
                                      + "UploadTimeStamp = '"
                                      + LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1))
                                      + "' where id = ?";
                                command.Bind(_order.id);
                            }

                            command.ExecuteNonQuery();
                        }
                    }

                    //delete old delivery orders because they are no longer valid
                    _deliveryOrders = null;
                    // The loop walks the _deliveryOrders field, which is read after the
                    // DeliveryOrders property check.
                    if (DeliveryOrders != null)
                    {
                        foreach (var deliveryOrder in _deliveryOrders)
                        {
                            // Editable delivery orders, or any delivery order when coming from the
                            // error page, are saved as deleted under the master id. A failed save
                            // stops this loop.
                            if (deliveryOrder.IsEditable() || IsFromErrorPage())
                            {
                                deliveryOrder.IsDeleted = true;
                                deliveryOrder.Parent_Id = _order.id;
                                result = DataSvc.Save(deliveryOrder, null, conn);
                                if (result == false) break;
                            }
                            else
                            {
                                // A locked delivery order stays in place, so its quantities are
                                // taken off the matching master line and only the rest is split
                                // again. For example, a master line with LineQuantity 10 and 2
                                // free goods, against a locked line with 4 and 1, keeps 6 and 1.
                                // Attached bundle lines are left out of this subtraction.
                                foreach (var deliveryLines in deliveryOrder.GetChild("order_lines__vr"))
                                {
                                    if (deliveryLines is MOrderLine deliveryLine && !deliveryLine.IsAttachedBundleLine)
                                    {
                                        VMOrderLine ol = OrderLines.FirstOrDefault(x => x.OrderLine.id == deliveryLine.id);
                                        if (ol != null)
                                        {
                                            ol.OrderLine.free_goods__v -= deliveryLine.free_goods__v;
                                            ol.OrderLine.free_goods_rule__v -= deliveryLine.free_goods_rule__v;
                                            ol.OrderLine.LineQuantity -= deliveryLine.LineQuantity;
                                            ol.OrderLine.delivery_quantity__v -= deliveryLine.delivery_quantity__v;
                                            // With manual free-goods splitting the Remaining
                                            // counters are not used, so they are only reduced in
                                            // automatic mode.
                                            if (!IsSplitManualFreeGoodsEnabled)
                                            {
                                                ol.RemainingFreeGoods -= deliveryLine.free_goods__v;
                                                ol.RemainingFreeGoodsRule -= deliveryLine.free_goods_rule__v;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    bool hasManagedDeliveryAddress = (DescrPageControl as DescribeOrderPageConfig).HasDeliveryAddressControl;

                    //set the header order flags
                    _order.master_order__v = false;
                    _order.delivery_order__v = true;
                    // At this point _order.id still holds the master id, so every delivery saved
                    // below points back to the master.
                    _order.parent_order__v = _order.id; //link orders together (this could be used for remote tracking of orders)
                    _order.entity_reference_id__v = _order.account__v;

                    _order.last_inventory_monitoring__v = null; //this is calculated on the server after uploaded

                    // The rule engine is created on first use. It is needed for the date limits
                    // and delivery totals calculated in the loop.
                    if (RuleEngine == null)
                        RuleEngine = new PricingRuleEngine(this);

                    foreach (var line in SafeOrderLines)
                    {
                        // For each kit, the per-kit count of every item line is stored, for
                        // example kit quantity 3 with item quantity 6 gives 2. This count is used
                        // later to scale item quantities per delivery. Kits with a zero quantity
                        // are skipped so the division never runs with a zero divisor.
                        if (line.Product.IsKit)
                        {
                            foreach (var kitItemLine in line.GetKitItemLines())
                            {
                                if (line.OrderLine.LineQuantity > 0)
                                {
                                    kitItemLine.Product.DefaultOrderCount = kitItemLine.OrderLine.LineQuantity / line.OrderLine.LineQuantity;
                                }
                            }
                        }
                    }

                    // The indices come in free-goods priority order rather than date order. This
                    // matters because the automatic free-goods counters are consumed by whichever
                    // delivery is handled first.
                    foreach (var i in GetDeliveryDateFreeGoodOrder())
                    {
                        //skip locked dates
                        if (DeliveryDates[i].Locked)
                            continue;

                        // Giving a new id to the reused order object makes each save below write a
                        // separate order row.
                        _order.SetNewId(conn);

                        _order.delivery_discount_applied__v = DeliveryDates[i].HasDeliveryDiscountsApplied;
                        _order.delivery_discounted_quantity__v = DeliveryDates[i].DeliveryDiscountQty;

                        _order.order_delivery_list_amount__v = DeliveryDates[i].DeliveryDiscountListAmount;
                        _order.order_delivery_net_amount__v = DeliveryDates[i].DeliveryDiscountNetAmount;
                        _order.order_delivery_discount_value__v = DeliveryDates[i].DeliveryDiscountValue;
                        _order.order_delivery_discount__v = DeliveryDates[i].DeliveryDiscount;

                        _order.order_combined_net_amount__v = DeliveryDates[i].DeliveryDiscountCombinedNetAmount;
                        _order.order_combined_total_discount__v = DeliveryDates[i].DeliveryDiscountCombinedTotalDiscount;

                        // Navigation entries that pointed at the old delivery order at the same
                        // index are moved to the new id, so history does not lead to a deleted
                        // record.
                        if (_deliveryOrders.Count > i)
                        {
                            foreach (TortenexNavigationState navigationState in navigationHistory.Where(state => state.ModelId == _deliveryOrders[i].id))
                            {
                                navigationState.ModelId = _order.id;
                            }
                        }

                        // Every unlocked delivery date must carry a date value, because Value is
                        // read without a check.
                        _order.delivery_date__v = DeliveryDates[i].Date.Value;
                        if (MOrder.NewSplitModeEnabled())
                        {
                            // The rank is zero-padded to five digits, so index 3 becomes "00003"
                            // and sorting the text keeps the numeric order.
                            _order.delivery_rank__v = i.ToString("00000");
                        }
                        // The account-partner split sets the delivery location and partner
                        // wholesaler. The other path sets the ship address and wholesaler__v
                        // instead. Each falls back to the originals captured above.
                        if (MOrder.UsingAccountPartnerForSplit())
                        {
                            _order.delivery_location__v = DeliveryDates[i].PartnerAddress != null ? DeliveryDates[i].PartnerAddress.id : originalDeliverylocation;
                            _order.wholesaler_account_partner__v = DeliveryDates[i].PartnerWholesaler != null ? DeliveryDates[i].PartnerWholesaler.id : originalDeliveryWholeSaler;
                        }
                        else
                        {
                            if (hasManagedDeliveryAddress)
                            {
                                // _shipAddress is overwritten for every date, and
                                // CopyShipAddressFields is called right after, so each delivery
                                // takes that date's address.
                                _shipAddress = DeliveryDates[i].Address ?? originalAddress;
                                CopyShipAddressFields();
                            }
                            _order.wholesaler__v = DeliveryDates[i].WholeSaler != null ? DeliveryDates[i].WholeSaler.id : originalWholeSaler;
                        }
                        _order.payer__v = DeliveryDates[i].Payer != null ? DeliveryDates[i].Payer.id : originalPayer;

                        //set the parent id on the lines to the newly created order
                        for (var lineIndex = 0; lineIndex < OrderLines.Count; lineIndex++)
                        {
                            var line = OrderLines[lineIndex];
                            // Fixed-kit item lines are skipped here; their quantities and ids are
                            // set through their kit line in the branches below.
                            if (line.Product.IsKitItem && ((VMKitItemOrderLine)line).KitOrderLine.Product.IsFixedKit()) continue;
                            if (_deliveryskipMe.Contains(line.OrderLine.id))
                                continue;
                            // Each line gets the new order as its parent and a fresh id, so the
                            // same line view model is saved as a new row for every delivery.
                            line.OrderLine.order__v = _order.id;
                            line.OrderLine.SetNewId(conn);
                            // A line with no split entry for this index delivers 0.
                            int qtyToDeliver = 0;
                            int remainingPackQtyToDeliver = 0;
                            // if split qty is set, we need to update qty's for the deliver order line to the split amount
                            // have to check against count because for group split when child is added to the parent the split stays 
                            if (line.SplitQuantity.Count > i)
                            {
                                qtyToDeliver = (int)line.SplitQuantity[i];
                                // The pack part is the split quantity minus the value from the
                                // line's indexer, never below zero. For example, a split of 5 and
                                // an indexer value of 2 give 3, while an indexer value of 7 gives
                                // 0.
                                remainingPackQtyToDeliver = qtyToDeliver - ((int)line[i]);
                                if (remainingPackQtyToDeliver < 0)
                                {
                                    remainingPackQtyToDeliver = 0;
                                }
                            }

                            // Per-delivery discounts are copied when this line has details for the
                            // index and cleared otherwise, so no values are left over from the
                            // previous delivery.
                            if (line.SplitDeliveryDiscountDetails.Count > i)
                            {
                                var deliveryDiscounts = line.SplitDeliveryDiscountDetails[i];
                                line.OrderLine.delivery_discounted_quantity__v = deliveryDiscounts.DeliveryQuantity;
                                line.OrderLine.delivery_line_discount__v = deliveryDiscounts.ProductDiscount;
                                line.OrderLine.delivery_line_discount_rule__v = deliveryDiscounts.ProductDiscountRule;
                                line.OrderLine.delivery_brand_discount__v = deliveryDiscounts.BrandDiscount;
                                line.OrderLine.delivery_brand_discount_rule__v = deliveryDiscounts.BrandDiscountRule;
                                line.OrderLine.delivery_group_discount__v = deliveryDiscounts.GroupDiscount;
                                line.OrderLine.delivery_group_discount_rule__v = deliveryDiscounts.GroupDiscountRule;
                                line.OrderLine.total_delivery_discount__v = deliveryDiscounts.TotalDiscount;
                                line.OrderLine.delivery_net_price__v = deliveryDiscounts.NetPrice;
                                line.OrderLine.delivery_list_amount__v = deliveryDiscounts.ListAmount;
                                line.OrderLine.delivery_net_amount__v = deliveryDiscounts.NetAmount;
                                line.OrderLine.delivery_discount_value__v = deliveryDiscounts.DiscountAmount;
                                line.OrderLine.delivery_pricing_rules__v = deliveryDiscounts.AppliedRules;

                                line.OrderLine.combined_net_amount__v = null;
                                line.OrderLine.combined_discount__v = null;
                            }
                            else
                            {
                                line.OrderLine.delivery_discounted_quantity__v = null;
                                line.OrderLine.delivery_line_discount__v = null;
                                line.OrderLine.delivery_line_discount_rule__v = null;
                                line.OrderLine.delivery_brand_discount__v = null;
                                line.OrderLine.delivery_brand_discount_rule__v = null;
                                line.OrderLine.delivery_group_discount__v = null;
                                line.OrderLine.delivery_group_discount_rule__v = null;
                                line.OrderLine.total_delivery_discount__v = null;
                                line.OrderLine.delivery_net_price__v = null;
                                line.OrderLine.delivery_list_amount__v = null;
                                line.OrderLine.delivery_net_amount__v = null;
                                line.OrderLine.delivery_discount_value__v = null;
                                line.OrderLine.delivery_pricing_rules__v = null;

                                line.OrderLine.combined_net_amount__v = null;
                                line.OrderLine.combined_discount__v = null;
                            }

                            if (EnhancedBundlePacksSupported && line.IsBundlePack)
                            {
                                // In old split the pack master line is not saved as a delivery
                                // line: its quantities are zeroed and it is discarded.
                                if (InOldSplit)
                                {
                                    // Dont create the master line for packs new and split
                                    line.Model.IsChanged_vod = false;
                                    // Quantity from the pack is going to be zero which wont save in the line
                                    line.OrderLine.quantity_from_pack__v = 0;
                                    line.OrderLine.delivery_quantity__v = 0;
                                    DiscardBeforeSave(line, new HashSet<string>());
                                }
                                else
                                {
                                    // In new split the pack line carries this delivery's quantity.
                                    // Each fixed-kit item is scaled by its per-kit count, for
                                    // example a count of 2 with a pack quantity of 3 gives 6, plus
                                    // the item's free goods.
                                    line.OrderLine.quantity_from_pack__v = qtyToDeliver;
                                    line.OrderLine.delivery_quantity__v = qtyToDeliver;

                                    if (line.Product.IsKit && line.Product.IsFixedKit())
                                    {
                                        foreach (var kitItemLine in line.GetKitItemLines())
                                        {
                                            kitItemLine.Model.IsChanged_vod = false;
                                            kitItemLine.OrderLine.order__v = _order.id;
                                            kitItemLine.OrderLine.SetNewId(conn);
                                            kitItemLine.OrderLine.quantity_from_pack__v = kitItemLine.Product.DefaultOrderCount.GetValueOrDefault() * line.OrderLine.quantity_from_pack__v;
                                            kitItemLine.OrderLine.delivery_quantity__v = kitItemLine.OrderLine.quantity_from_pack__v + kitItemLine.OrderLine.free_goods__v;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // In manual mode free goods come from SplitFreeGoods for this
                                // index, or 0 when none is set. They are added on top of the split
                                // quantity, so a split of 5 with 2 free goods delivers 7.
                                if (IsSplitManualFreeGoodsEnabled)
                                {
                                    if (line.SplitFreeGoods.ContainsKey(i))
                                    {
                                        line.OrderLine.free_goods__v = line.SplitFreeGoods[i];
                                        line.OrderLine.free_goods_rule__v = line.SplitFreeGoods[i];
                                    }
                                    else
                                    {
                                        line.OrderLine.free_goods__v = 0;
                                        line.OrderLine.free_goods_rule__v = 0;
                                    }

                                    line.OrderLine.LineQuantity = qtyToDeliver;
                                    line.OrderLine.quantity_from_pack__v = remainingPackQtyToDeliver;
                                    // For pack-added lines in enhanced new split, the override is
                                    // the quantity above the pack part, never negative. For
                                    // example, LineQuantity 5 with a pack part of 3 gives 2, while
                                    // a pack part of 6 gives 0.
                                    if (line.OrderLine.added_from_pack__v && EnhancedBundlePacksSupported && !InOldSplit)
                                    {
                                        var qtyOverride = line.OrderLine.LineQuantity - line.OrderLine.quantity_from_pack__v;
                                        if (qtyOverride < 0)
                                        {
                                            qtyOverride = 0;
                                        }
                                        line.OrderLine.quantity_override__v = (int)qtyOverride;
                                    }
                                    else
                                    {
                                        line.OrderLine.quantity_override__v = 0;
                                    }
                                    line.OrderLine.delivery_quantity__v = line.OrderLine.LineQuantity + line.OrderLine.free_goods__v;
                                    if (line.Product.IsKit && line.Product.IsFixedKit())
                                    {
                                        foreach (var kitItemLine in line.GetKitItemLines())
                                        {
                                            // Fixed-kit items follow their kit: the item quantity
                                            // and pack part are the per-kit count times the kit's
                                            // values, and each item uses its own manual free-goods
                                            // entry.
                                            kitItemLine.OrderLine.LineQuantity = kitItemLine.Product.DefaultOrderCount.GetValueOrDefault() * line.OrderLine.LineQuantity;
                                            kitItemLine.OrderLine.quantity_from_pack__v = kitItemLine.Product.DefaultOrderCount.GetValueOrDefault() * remainingPackQtyToDeliver;
                                            if (kitItemLine.SplitFreeGoods.ContainsKey(i))
                                            {
                                                kitItemLine.OrderLine.free_goods__v = kitItemLine.SplitFreeGoods[i];
                                                kitItemLine.OrderLine.free_goods_rule__v = kitItemLine.SplitFreeGoods[i];
                                            }
                                            else
                                            {
                                                kitItemLine.OrderLine.free_goods__v = 0;
                                                kitItemLine.OrderLine.free_goods_rule__v = 0;
                                            }
                                            kitItemLine.OrderLine.delivery_quantity__v = kitItemLine.OrderLine.LineQuantity + kitItemLine.OrderLine.free_goods__v;
                                            kitItemLine.OrderLine.order__v = _order.id;
                                            kitItemLine.OrderLine.SetNewId(conn);
                                        }
                                    }
                                }
                                else
                                {
                                    // In automatic mode the split quantity includes free goods.
                                    // The free part is capped by what remains on the line. For
                                    // example, a split of 5 with a pack part of 3 gives 2
                                    // candidates; with 1 remaining, free goods become 1,
                                    // LineQuantity 4 and the delivery quantity 5, and the
                                    // remaining count drops to 0.
                                    var freeGoods = qtyToDeliver - remainingPackQtyToDeliver;
                                    if (freeGoods > 0)
                                    {
                                        line.OrderLine.free_goods__v = Math.Min(freeGoods, line.RemainingFreeGoods);
                                        line.OrderLine.free_goods_rule__v = Math.Min(freeGoods, line.RemainingFreeGoodsRule);
                                    }
                                    else
                                    {
                                        line.OrderLine.free_goods__v = 0;
                                        line.OrderLine.free_goods_rule__v = 0;
                                    }

                                    line.OrderLine.LineQuantity = qtyToDeliver - line.OrderLine.free_goods__v;
                                    line.OrderLine.quantity_from_pack__v = remainingPackQtyToDeliver;
                                    if (line.OrderLine.added_from_pack__v && EnhancedBundlePacksSupported && !InOldSplit)
                                    {
                                        var qtyOverride = line.OrderLine.LineQuantity - line.OrderLine.quantity_from_pack__v;
                                        if (qtyOverride < 0)
                                        {
                                            qtyOverride = 0;
                                        }
                                        line.OrderLine.quantity_override__v = (int)qtyOverride;
                                    }
                                    else
                                    {
                                        line.OrderLine.quantity_override__v = 0;
                                    }
                                    line.OrderLine.delivery_quantity__v = line.OrderLine.LineQuantity + line.OrderLine.free_goods__v;
                                    line.RemainingFreeGoods -= line.OrderLine.free_goods__v;
                                    line.RemainingFreeGoodsRule -= line.OrderLine.free_goods_rule__v;
                                    if (line.Product.IsKit && line.Product.IsFixedKit())
                                    {
                                        foreach (var kitItemLine in line.GetKitItemLines())
                                        {
                                            kitItemLine.OrderLine.LineQuantity = kitItemLine.Product.DefaultOrderCount.GetValueOrDefault() * line.OrderLine.LineQuantity;
                                            kitItemLine.OrderLine.quantity_from_pack__v = kitItemLine.Product.DefaultOrderCount.GetValueOrDefault() * remainingPackQtyToDeliver;
                                            // A kit item's whole remaining free goods go to the
                                            // first delivery in this order with a positive
                                            // quantity. Its counters are then zeroed, so later
                                            // deliveries get none.
                                            if (qtyToDeliver > 0)
                                            {
                                                kitItemLine.OrderLine.free_goods__v = kitItemLine.RemainingFreeGoods;
                                                kitItemLine.OrderLine.free_goods_rule__v = kitItemLine.RemainingFreeGoodsRule;
                                                kitItemLine.RemainingFreeGoods = 0;
                                                kitItemLine.RemainingFreeGoodsRule = 0;
                                            }
                                            else
                                            {
                                                kitItemLine.OrderLine.free_goods__v = 0;
                                                kitItemLine.OrderLine.free_goods_rule__v = 0;
                                            }
                                            kitItemLine.OrderLine.delivery_quantity__v = kitItemLine.OrderLine.LineQuantity + kitItemLine.OrderLine.free_goods__v;
                                            kitItemLine.OrderLine.order__v = _order.id;
                                            kitItemLine.OrderLine.SetNewId(conn);
                                        }
                                    }
                                }
                            }
                            // When the rule engine limits the line on this delivery date, the line
                            // is kept out of this delivery's save.
                            if (RuleEngine.IsLimitedByDeliveryDate(DeliveryDates[i].Date, line))
                            {
                                line.Model.IsChanged_vod = false;
                                DiscardBeforeSave(line, new HashSet<string>());
                            }
                        }

                        // Delivery totals are calculated only after every line holds this date's
                        // quantities and discounts, and before the order is saved.
                        RuleEngine.CalculateDeliveryOrder();

                        //set the line so they no longer show up as changed except on the last one 
                        foreach (var orderLine in SafeOrderLines)
                        {
                            orderLine.OrderLine.IsChanged_vod = false;
                        }
                        // The order is saved with its related children on the shared connection. A
                        // failed save ends the date loop, and finally then rolls back.
                        result = DataSvc.Save(_order, RelatedChildrenToSave(), conn);
                        if (result == false)
                            break;
                    }
                }
                catch (SQLiteException)
                {
                    // SQLite errors are swallowed here. Other exceptions also clear result so that
                    // finally rolls back, and they then propagate.
                    result = false;
                }
                catch (Exception)
                {
                    result = false;
                    throw;
                }
                finally
                {
                    //if all saves are successful, commit the transaction, otherwise rollback
                    if (result)
                    {
                        conn.Commit();
                    }
                    else
                    {
                        conn.Rollback();
                    }
                }
            }

            // Model.id is set back to the id captured before the split, because each delivery gave
            // the order a new id.
            this.Model.id = orderId;

            InSaveDelivery = false;

            // False means the whole transaction was rolled back, including the master flag and any
            // deletions.
            return result;
        }
        #endregion
        #endregion
    }
}
