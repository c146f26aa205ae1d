/*
 * Splits an order into delivery orders, one per unlocked delivery date, and saves them with the
 * parent's state in a single SQLite transaction; it also handles delete and email receipt checks
 * for the order. MemorySaveDeliveryOrders resets or reduces the per-line free goods pools. It then
 * reuses one shallow copy of the order, giving it a new id and fresh cloned lines for each date,
 * prices it through the rule engine and saves it. The DiscardBeforeSave overloads clear the
 * IsNew_vod flag on lines, on the view's lines or on the delivery copies, that their models say
 * may be dropped, with kit groups handled together. Delete removes the delivery orders before the
 * base delete runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Utils.OrderManagement;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.OrderManagement.DateTimeUsage;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SQLite;


namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        // Deliveries are created in memory and saved together with the order

        private bool MemorySaveDeliveryOrders()
        {
            // InSaveDelivery stays true while deliveries are built; it is reset only after the
            // transaction block completes normally.
            InSaveDelivery = true;

            //Allow free goods to be split between multiple delivery orders when splitting orders
            if (SeltaVo.Model.OrderManagement.MOrder.NewSplitModeEnabled())
            {
                // In new split mode, each non-bundle line not in _deliveryskipMe starts with full
                // pools. Delivery quantity becomes ordered plus free goods, e.g. 10 + 2 = 12, and
                // the remaining free goods and free goods rule counters start from the line's own
                // values.
                foreach (var line in SafeOrderLines)
                {
                    if (!line.IsBundlePack)
                    {
                        if (!_deliveryskipMe.Contains(line.OrderLine.id))
                        {
                            line.OrderLine.delivery_quantity__v = line.OrderLine.LineQuantity + line.OrderLine.free_goods__v;
                            line.Remaining = line.OrderLine.delivery_quantity__v;
                            line.RemainingFreeGoods = line.OrderLine.free_goods__v;
                            line.RemainingFreeGoodsRule = line.OrderLine.free_goods_rule__v;
                        }
                    }
                }
            }

            // These are the parent's values before any delivery overwrites them on the shared
            // copy; each date falls back to them when it names no partner, wholesaler, address or
            // payer of its own.
            var savedDeliveryLocation = _order.delivery_location__v;
            var savedWholesalerPartner = _order.wholesaler_account_partner__v;
            var savedWholesaler = _order.wholesaler__v;
            var savedShipAddress = _shipAddress;
            var savedPayer = _order.payer__v;

            // This one flag decides the outcome: any failed save or SQLite error sets it false and
            // leads to rollback in finally.
            bool ob_result = true;

            var sqlConn = MemoryService.SQLConnection;

            // The connection lock is held for the whole transaction so no other work interleaves
            // with the delivery inserts.
            using (sqlConn.Lock())
            {
                try
                {
                    sqlConn.BeginTransaction();

                    // Update the parent

                    SeltaVo.Model.OrderManagement.MOrder newSplitParentOrder =
                        Utils.ShallowCloneHelper.GetShallowCopyByReflection<SeltaVo.Model.OrderManagement.MOrder>(
                            _order);

                    // The copy starts with an empty order-line list; delivery lines are added to
                    // it per date below.
                    newSplitParentOrder.Children["order_lines__vr"] = new List<SObject>();         
                    // The first split turns the parent into a master order, both on the copy and
                    // in the table. The UploadTimeStamp is set to the current time plus one year,
                    // formatted by LocalizationUtils.
                    if (!newSplitParentOrder.master_order__v)
                    {
                        newSplitParentOrder.master_order__v = true;
                        newSplitParentOrder.IsChanged_vod = true;
                        SQLiteCommand cmd = sqlConn.CreateCommand();
                        // An id longer than 20 characters is matched against both id and
                        // mobile_id__v when that field exists in metadata. Otherwise only id is
                        // matched.
                        if (newSplitParentOrder != null && !string.IsNullOrEmpty(newSplitParentOrder.id) &&
                            _order.id.Length > 20 && MetadataProvider.DoesFieldExist("order__v", "mobile_id__v"))
                        {
                            cmd.CommandText = "update order__v set master_order__v = 'true', IsChanged_vod = 'true'," +
                                              "UploadTimeStamp = ?" +
                                              " where id = ? or mobile_id__v = ?";
                            cmd.Bind(LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1)));
                            cmd.Bind(_order.id);
                            cmd.Bind(_order.id);
                        }
                        else
                        {
                            cmd.CommandText = "update order__v set master_order__v = 'true', IsChanged_vod = 'true'," +
                                              "UploadTimeStamp = ?" +
                                              " where id = ?";
                            cmd.Bind(LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1)));
                            cmd.Bind(_order.id);
                        }
                        cmd.ExecuteNonQuery();
                    }
                    else if(!SeltaVo.Model.OrderManagement.MOrder.NewSplitModeEnabled())
                    {
                        newSplitParentOrder.IsChanged_vod = true;
                        SQLiteCommand cmd = sqlConn.CreateCommand();
                        if (newSplitParentOrder != null && !string.IsNullOrEmpty(_order.id) &&
                            _order.id.Length > 20 && MetadataProvider.DoesFieldExist("order__v", "mobile_id__v"))
                        {
                            cmd.CommandText = "update order__v set IsChanged_vod = 'true'," +
                                              "UploadTimeStamp = ?" +
                                              " where id = ? or mobile_id__v = ?";
                            cmd.Bind(LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1)));
                            cmd.Bind(_order.id);
                            cmd.Bind(_order.id);
                        }
                        else
                        {
                            cmd.CommandText = "update order__v set IsChanged_vod = 'true'," +
                                              "UploadTimeStamp = ?" +
                                              " where id = ?";
                            cmd.Bind(LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1)));
                            cmd.Bind(_order.id);
                        }
                        cmd.ExecuteNonQuery();
                    }

                    // Deliveries that can no longer be edited keep their lines. Their free goods
                    // are subtracted from the matching non-bundle line's pools so that new
                    // deliveries only hand out what is left. This is skipped on the error page and
                    // when free goods are split manually.
                    if (DeliveryOrders != null)
                    {
                        foreach (var order in _deliveryOrders)
                        {
                            if (!order.IsEditable())
                            {
                                if (!IsFromErrorPage())
                                {
                                    foreach (SObject item in order.GetChild("order_lines__vr"))
                                    {
                                        SeltaVo.Model.OrderManagement.MOrderLine deliveryLine = item as SeltaVo.Model.OrderManagement.MOrderLine;
                                        if (deliveryLine != null)
                                        {
                                            if (!deliveryLine.IsAttachedBundleLine)
                                            {
                                                // The first non-bundle view line with the same
                                                // product id is taken; bundle-attached delivery
                                                // lines are ignored.
                                                var tempItem = OrderLines.FirstOrDefault(x => x.Product.Product.id == deliveryLine.product__v
                                                            && x.IsBundlePack == false);
                                                if (tempItem != null && !IsSplitManualFreeGoodsEnabled)
                                                {
                                                    tempItem.RemainingFreeGoods -= deliveryLine.free_goods__v;
                                                    tempItem.RemainingFreeGoodsRule -= deliveryLine.free_goods_rule__v;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }


                    // This assumes DescrPageControl is a DescribeOrderPageConfig; it decides
                    // whether ship address fields are copied per delivery.
                    bool hasDeliveryLocation = (DescrPageControl as DescribeOrderPageConfig).HasDeliveryAddressControl;

                    // From here the copy is turned into a delivery order that points back to the
                    // parent through parent_order__v and to the account through
                    // entity_reference_id__v.
                    newSplitParentOrder.master_order__v = false;
                    newSplitParentOrder.delivery_order__v = true;
                    newSplitParentOrder.parent_order__v = _order.id;
                    newSplitParentOrder.entity_reference_id__v = _order.account__v;
                    // The rule engine is created on demand because it is needed below both for
                    // date limits and for pricing each delivery.
                    if (RuleEngine == null)
                    {
                        RuleEngine = new PricingRuleEngine(this);
                    }

                    //Make sure # of kits is set.
                    foreach (var l in SafeOrderLines)
                    {
                        // Each kit component's per-kit count is stored before splitting, so
                        // component lines can be scaled from a delivery's kit quantity. For
                        // example, 12 components on a kit line of 4 give 3 per kit. A kit quantity
                        // of 0 leaves the count as it was.
                        if (l.Product.IsKit)
                        {
                            foreach (var kit in l.GetKitItemLines())
                            {
                                if (l.OrderLine.LineQuantity > 0)
                                {
                                    kit.Product.DefaultOrderCount = kit.OrderLine.LineQuantity / l.OrderLine.LineQuantity;
                                }
                            }
                        }
                    }

                    
                    // Indices come in the order GetDeliveryDateFreeGoodOrder returns them, and
                    // that order decides which deliveries draw first from the free goods pools.
                    // Locked dates get no new delivery.
                    foreach (int index in GetDeliveryDateFreeGoodOrder())
                    {
                        if (!DeliveryDates[index].Locked)
                        {
                            // The same copy object is reused for every date. A new id and a
                            // cleared line list make each pass save as a separate delivery order.
                            newSplitParentOrder.SetNewId(sqlConn);
                            newSplitParentOrder.Children["order_lines__vr"].Clear();

                            newSplitParentOrder.delivery_date__v = DeliveryDates[index].Date.Value;
                            // used to retrieve the proper sorting code
                            if (SeltaVo.Model.OrderManagement.MOrder.NewSplitModeEnabled())
                            {
                                // The rank is the date index padded to five digits, e.g. index 3
                                // gives "00003".
                                newSplitParentOrder.delivery_rank__v = index.ToString("00000");
                            }

                            // In account-partner split mode, the delivery location and wholesaler
                            // partner come from the date. Otherwise the ship address (when the
                            // page has that control) and the wholesaler come from it. Each falls
                            // back to the saved parent value.
                            if (SeltaVo.Model.OrderManagement.MOrder.UsingAccountPartnerForSplit())
                            {
                                newSplitParentOrder.delivery_location__v = DeliveryDates[index].PartnerAddress != null
                                    ? DeliveryDates[index].PartnerAddress.id
                                    : savedDeliveryLocation;
                                newSplitParentOrder.wholesaler_account_partner__v =
                                    DeliveryDates[index].PartnerWholesaler != null
                                        ? DeliveryDates[index].PartnerWholesaler.id
                                        : savedWholesalerPartner;
                            }
                            else
                            {
                                if (hasDeliveryLocation)
                                {
                                    SeltaVo.Model.MAddress deliveryAddress =
                                        DeliveryDates[index].Address ?? savedShipAddress;


                                    CopyShipAddressFromAddress(newSplitParentOrder, deliveryAddress);
                                }

                                newSplitParentOrder.wholesaler__v =
                                    DeliveryDates[index].WholeSaler != null ? DeliveryDates[index].WholeSaler.id : savedWholesaler;
                            }

                            // The payer follows the same rule in both modes: the date's payer if
                            // set, otherwise the parent's.
                            newSplitParentOrder.payer__v = DeliveryDates[index].Payer != null ? DeliveryDates[index].Payer.id : savedPayer;

                            for (int curLine = 0; curLine < OrderLines.Count; curLine++)
                            {
                                VMOrderLine vOrder = OrderLines[curLine];

                                // Components of fixed kits are skipped here; their delivery lines
                                // are created under the kit line itself further down.
                                if (vOrder.Product.IsKitItem &&
                                    ((VMKitItemOrderLine)vOrder).KitOrderLine.Product.IsFixedKit())
                                {
                                    continue;
                                }

                                if (!_deliveryskipMe.Contains(vOrder.OrderLine.id))
                                {
                                    // Each included line is shallow-copied, linked to this
                                    // delivery by reference and by order__v, and given its own new
                                    // id.
                                    SeltaVo.Model.OrderManagement.MOrderLine newOrder =
                                        Utils.ShallowCloneHelper.GetShallowCopyByReflection<SeltaVo.Model.OrderManagement.MOrderLine>(
                                            vOrder.OrderLine);
                                    newOrder.References["order__vr"] =
                                        newSplitParentOrder;
                                    newSplitParentOrder.Children["order_lines__vr"].Add(newOrder);
                                    newOrder.order__v = newSplitParentOrder.id;
                                    newOrder.SetNewId(sqlConn);

                                    int splitQuantity = 0;
                                    int vOrderPackQty = 0;
                                    //Grab the amount of the order that should be in the delivery
                                    if (vOrder.SplitQuantity.Count > index)
                                    {
                                        splitQuantity = (int)vOrder.SplitQuantity[index];
                                        vOrderPackQty = splitQuantity - (int)vOrder[index];
                                        if (vOrderPackQty < 0)
                                            vOrderPackQty = 0;
                                    }

                                    // With enhanced bundle packs, a bundle pack line ships exactly
                                    // its split quantity as pack quantity. Fixed kit components
                                    // get their per-kit count times that, e.g. 2 × 5 = 10, plus
                                    // their own copied free goods.
                                    if (EnhancedBundlePacksSupported && vOrder.IsBundlePack)
                                    {
                                        int bundleLinesThisOrder = splitQuantity;
                                        newOrder.quantity_from_pack__v = bundleLinesThisOrder;
                                        newOrder.delivery_quantity__v = bundleLinesThisOrder;

                                        //If Split Bundle packs is enabled and there are bundle pack kits, we need to create child lines for them 
                                        if (vOrder.Product.IsKit && vOrder.Product.IsFixedKit())
                                        {
                                            foreach (var kit in vOrder.GetKitItemLines())
                                            {
                                                SeltaVo.Model.OrderManagement.MOrderLine newKitOrderLine =
                                                    Utils.ShallowCloneHelper
                                                        .GetShallowCopyByReflection<SeltaVo.Model.OrderManagement.MOrderLine>(kit.OrderLine);
                                                newKitOrderLine.References[
                                                        "order__vr"] =
                                                    newSplitParentOrder;
                                                newSplitParentOrder.Children["order_lines__vr"].Add(newKitOrderLine);
                                                newKitOrderLine.IsChanged_vod = false;

                                                newKitOrderLine.order__v = newSplitParentOrder.id;
                                                newKitOrderLine.SetNewId(sqlConn);

                                                newKitOrderLine.quantity_from_pack__v = kit.Product.DefaultOrderCount.GetValueOrDefault() * newOrder.quantity_from_pack__v;
                                                newKitOrderLine.delivery_quantity__v = newKitOrderLine.quantity_from_pack__v + newKitOrderLine.free_goods__v;
                                            }
                                        }
                                    }
                                    else if (IsSplitManualFreeGoodsEnabled)
                                    {
                                        // Manual free goods come per date from SplitFreeGoods, and
                                        // both free goods fields take that number; a date with no
                                        // entry gets 0. Here free goods are added on top of the
                                        // split quantity.
                                        if (vOrder.SplitFreeGoods.ContainsKey(index))
                                        {
                                            newOrder.free_goods__v = vOrder.SplitFreeGoods[index];
                                            newOrder.free_goods_rule__v = vOrder.SplitFreeGoods[index];
                                        }
                                        else
                                        {
                                            newOrder.free_goods__v = 0;
                                            newOrder.free_goods_rule__v = 0;
                                        }

                                        newOrder.LineQuantity = splitQuantity;
                                        newOrder.quantity_from_pack__v = vOrderPackQty;
                                        if (newOrder.added_from_pack__v && EnhancedBundlePacksSupported)
                                        {
                                            // For a line added from a pack, the override is the
                                            // quantity beyond the pack part, clamped at zero. For
                                            // example, a line quantity of 10 with 3 from the pack
                                            // gives 7.
                                            long itemsLeftForBundlePack = newOrder.LineQuantity - newOrder.quantity_from_pack__v;
                                            if (itemsLeftForBundlePack < 0)
                                                itemsLeftForBundlePack = 0;
                                            newOrder.quantity_override__v = (int)itemsLeftForBundlePack;
                                        }
                                        else
                                        {
                                            newOrder.quantity_override__v = 0;
                                        }

                                        // For example, a split of 10 with 2 manual free goods
                                        // ships 12.
                                        newOrder.delivery_quantity__v = newOrder.LineQuantity + newOrder.free_goods__v;

                                        //If we add a bundle pack kit, we need to create a child line for the kit
                                        if (vOrder.Product.IsKit && vOrder.Product.IsFixedKit())
                                        {
                                            foreach (var kit in vOrder.GetKitItemLines())
                                            {
                                                SeltaVo.Model.OrderManagement.MOrderLine newKitOrderLine =
                                                    Utils.ShallowCloneHelper.GetShallowCopyByReflection<SeltaVo.Model.OrderManagement.MOrderLine>(
                                                        kit.OrderLine);
                                                newKitOrderLine.References[
                                                        "order__vr"] =
                                                    newSplitParentOrder;
                                                newSplitParentOrder.Children["order_lines__vr"].Add(newKitOrderLine);
                                                newKitOrderLine.LineQuantity = kit.Product.DefaultOrderCount.GetValueOrDefault() * newOrder.LineQuantity;
                                                newKitOrderLine.quantity_from_pack__v = kit.Product.DefaultOrderCount.GetValueOrDefault() * vOrderPackQty;
                                                if (kit.SplitFreeGoods.ContainsKey(index))
                                                {
                                                    newKitOrderLine.free_goods__v = kit.SplitFreeGoods[index];
                                                    newKitOrderLine.free_goods_rule__v = kit.SplitFreeGoods[index];
                                                }
                                                else
                                                {
                                                    newKitOrderLine.free_goods__v = 0;
                                                    newKitOrderLine.free_goods_rule__v = 0;
                                                }
                                                newKitOrderLine.delivery_quantity__v = newKitOrderLine.LineQuantity + newKitOrderLine.free_goods__v;
                                                newKitOrderLine.order__v = newSplitParentOrder.id;
                                                newKitOrderLine.SetNewId(sqlConn);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // By default, free goods are taken from the line's
                                        // remaining pool, limited to the part of the split that is
                                        // not from packs, and are counted inside the split
                                        // quantity. For example, a split of 10 with 3 from a pack
                                        // leaves 7. With 4 free goods remaining, the line gets 4
                                        // free, a LineQuantity of 6 and a delivery of 10, and the
                                        // pool drops to 0 for later dates.
                                        int remainingQuantity = splitQuantity - vOrderPackQty;
                                        if (remainingQuantity > 0)
                                        {
                                            // Apply free goods as well
                                            newOrder.free_goods__v = Math.Min(remainingQuantity, vOrder.RemainingFreeGoods);
                                            newOrder.free_goods_rule__v = Math.Min(remainingQuantity, vOrder.RemainingFreeGoodsRule);
                                        }
                                        else
                                        {
                                            newOrder.free_goods__v = 0;
                                            newOrder.free_goods_rule__v = 0;
                                        }

                                        newOrder.LineQuantity = splitQuantity - newOrder.free_goods__v;
                                        newOrder.quantity_from_pack__v = vOrderPackQty;
                                        // This override rule is the same as in the manual branch
                                        // but is skipped when InOldSplit is set, leaving the
                                        // override at 0.
                                        if (newOrder.added_from_pack__v && EnhancedBundlePacksSupported && !InOldSplit)
                                        {
                                            long itemsLeftForBundlePack = newOrder.LineQuantity - newOrder.quantity_from_pack__v;
                                            if (itemsLeftForBundlePack < 0)
                                                itemsLeftForBundlePack = 0;
                                            newOrder.quantity_override__v = (int)itemsLeftForBundlePack;
                                        }
                                        else
                                        {
                                            newOrder.quantity_override__v = 0;
                                        }
                                        newOrder.delivery_quantity__v = newOrder.LineQuantity + newOrder.free_goods__v;
                                        // Taking the shipped free goods out of the pool is what
                                        // stops the same free goods being given to more than one
                                        // delivery date.
                                        vOrder.RemainingFreeGoods -= newOrder.free_goods__v;
                                        vOrder.RemainingFreeGoodsRule -= newOrder.free_goods_rule__v;

                                        //If we add a bundle pack kit, we need to create a child line for the kit
                                        if (vOrder.Product.IsKit && vOrder.Product.IsFixedKit())
                                        {
                                            foreach (var kit in vOrder.GetKitItemLines())
                                            {
                                                SeltaVo.Model.OrderManagement.MOrderLine newKitOrderLine =
                                                    Utils.ShallowCloneHelper.GetShallowCopyByReflection<SeltaVo.Model.OrderManagement.MOrderLine>(
                                                        kit.OrderLine);
                                                newKitOrderLine.References[
                                                        "order__vr"] =
                                                    newSplitParentOrder;
                                                newSplitParentOrder.Children["order_lines__vr"].Add(newKitOrderLine);
                                                newKitOrderLine.LineQuantity =
                                                    kit.Product.DefaultOrderCount.GetValueOrDefault() * newOrder.LineQuantity;
                                                newKitOrderLine.quantity_from_pack__v =
                                                    kit.Product.DefaultOrderCount.GetValueOrDefault() * vOrderPackQty;
                                                // All of a component's remaining free goods go to
                                                // the first delivery with a positive split quantity,
                                                // then its pools are zeroed. Later deliveries get
                                                // none, and so does any delivery with a split of 0.
                                                if (splitQuantity > 0)
                                                {
                                                    // RemainingFreeGoods is maintained on the parent.  For each delivery we want to move
                                                    // all of the free goods remaining from the parent into each child.
                                                    newKitOrderLine.free_goods__v = kit.RemainingFreeGoods;
                                                    newKitOrderLine.free_goods_rule__v = kit.RemainingFreeGoodsRule;
                                                    kit.RemainingFreeGoods = 0;
                                                    kit.RemainingFreeGoodsRule = 0;
                                                }
                                                else
                                                {
                                                    newKitOrderLine.free_goods__v = 0;
                                                    newKitOrderLine.free_goods_rule__v = 0;
                                                }
                                                
                                                newKitOrderLine.delivery_quantity__v = 
                                                    newKitOrderLine.LineQuantity +
                                                    newKitOrderLine.free_goods__v;
                                                newKitOrderLine.order__v = newSplitParentOrder.id;
                                                newKitOrderLine.SetNewId(sqlConn);
                                            }
                                        }
                                    }
                                    
                                    // When the rule engine limits this line by the delivery date,
                                    // the line is marked unchanged and the delivery copies go
                                    // through the memory discard check with a fresh processed set.
                                    if (RuleEngine.IsLimitedByDeliveryDate(DeliveryDates[index].Date, vOrder))
                                    {
                                        newOrder.IsChanged_vod = false;
                                        DiscardBeforeMemorySave(vOrder, newSplitParentOrder, new HashSet<string>());
                                    }
                                }
                            }

                            // Pricing runs on the whole delivery once all its lines exist. Lines
                            // are then marked unchanged before the order and its related children
                            // are saved.
                            RuleEngine.CalculateMemoryDeliveryOrder(newSplitParentOrder);

                            foreach (SObject item in newSplitParentOrder.Children["order_lines__vr"])
                            {
                                item.IsChanged_vod = false;
                            }

                            ob_result = DataSvc.Save(newSplitParentOrder, RelatedChildrenToSave(), sqlConn);

                            // The first failed save stops the loop, and the rollback in finally
                            // discards every delivery and parent update made in this call.
                            if (ob_result == false)
                            {
                                break;
                            }
                        }
                    }

                }
                catch (SQLiteException)
                {
                    ob_result = false;
                }
                finally
                {
                    if (ob_result)
                    {
                        sqlConn.Commit();
                    }
                    else
                    {
                        sqlConn.Rollback();
                    }
                }
            }

            InSaveDelivery = false;

            return ob_result;
        }

        /// <summary>
        /// Runs the per-line discard check over every visible line with one shared processed set,
        /// so each non-fixed kit group is evaluated once.
        /// </summary>
        private void DiscardBeforeSave()
        {
            if ((_touchEntryMode | TouchEntryMode.Barcode) != 0)
            {
                HashSet<string> processed = new HashSet<string>();
                foreach (var item in SafeOrderLines)
                {
                    DiscardBeforeSave(item, processed);
                }
            }
        }

        /// <summary>
        /// Clears IsNew_vod on a new line whose model reports it may be discarded. Lines that are
        /// already saved are left as they are.
        /// </summary>
        private void DiscardBeforeSave(VMOrderLine item, HashSet<string> processed)
        {
            if (!item.OrderLine.IsNew_vod)
            {
                return;
            }

            // When kit components are fixed, only the kit line decides. If it is discardable and
            // no clone validation is running, it and all its components stop being new.
            if (TortenexSettings.KitComponentsFixed)
            {
                if (item is VMKitItemOrderLine)
                {
                    return;
                }

                if (item.OrderLine.DiscardBeforeSave() && !InCloneValidation)
                {
                    item.Model.IsNew_vod = false;
                    foreach (VMKitItemOrderLine child in item.GetKitItemLines())
                    {
                        child.Model.IsNew_vod = false;
                    }
                }
            }
            else if (item is VMKitItemOrderLine)
            {
                // A component of a non-fixed kit stands for its whole group; the processed set
                // stops a later sibling from repeating the check.
                if (processed.Contains(item.OrderLine.id))
                {
                    return;
                }

                bool result = false;
                List<VMKitItemOrderLine> siblings = ((VMKitItemOrderLine)item).KitOrderLine.GetKitItemLines();

                // The group is cleared only if every sibling is discardable. The first that is not
                // ends the loop with a false result, and an empty group also leaves it false.
                foreach (var child in siblings)
                {
                    processed.Add(child.OrderLine.id);
                    result = child.OrderLine.DiscardBeforeSave();
                    if (!result)
                        break;
                }

                if (result)
                {
                    foreach (var child in siblings)
                    {
                        child.OrderLine.IsNew_vod = false;
                    }
                }
            }
            else if (item.OrderLine.DiscardBeforeSave())
            {
                item.Model.IsNew_vod = false;
            }
        }

        /// <summary>
        /// Same rules as DiscardBeforeSave, but applied to the copies in a delivery order. Each
        /// copy is found as the first line with the same product id and bundle pack name, and the
        /// view line's own model is not touched.
        /// </summary>
        private void DiscardBeforeMemorySave(VMOrderLine item, SeltaVo.Model.OrderManagement.MOrder deliveryOrder,
            HashSet<string> processed)
        {
            // Find the corresponding model in the delivery order
            SeltaVo.Model.OrderManagement.MOrderLine itemModel = deliveryOrder.Children[
                "order_lines__vr"
            ].Cast<SeltaVo.Model.OrderManagement.MOrderLine>().FirstOrDefault(x =>
                    x.product__v == item.Product.Product.id
                    && x.bundle_pack_name__v == item.OrderLine.bundle_pack_name__v
            );

            // If it's not new, we want to leave it alone
            if (itemModel == null || !itemModel.IsNew_vod)
            {
                return;
            }

            // With fixed kit components, a discardable kit copy clears IsNew_vod on itself and on
            // every component copy that can be found in the delivery.
            if (TortenexSettings.KitComponentsFixed)
            {
                if (item is VMKitItemOrderLine)
                {
                    return;
                }

                if (itemModel.DiscardBeforeSave())
                {
                    itemModel.IsNew_vod = false;

                    // If the top level order line went through the discard process, all the children must also
                    // be going through the discard process.
                    foreach (VMKitItemOrderLine child in item.GetKitItemLines())
                    {
                        var childModel = deliveryOrder.Children["order_lines__vr"]
                            .Cast<SeltaVo.Model.OrderManagement.MOrderLine>().FirstOrDefault(x =>
                                    x.product__v == child.Product.Product.id &&
                                    x.bundle_pack_name__v == child.OrderLine.bundle_pack_name__v
                            );

                        if (childModel != null)
                        {
                            childModel.IsNew_vod = false;
                        }
                    }
                }
            }
            else if (item is VMKitItemOrderLine)
            {
                // The processed set holds delivery copy ids, so a kit group is judged only once
                // per set passed in.
                if (processed.Contains(itemModel.id))
                {
                    return;
                }

                bool result = false;
                List<VMKitItemOrderLine> siblings = ((VMKitItemOrderLine)item).KitOrderLine.GetKitItemLines();

                // Siblings with no copy in this delivery are skipped and do not affect the result.
                // If none are found, result stays false and nothing is cleared.
                foreach (var child in siblings)
                {
                    var childModel = deliveryOrder.Children["order_lines__vr"]
                        .Cast<SeltaVo.Model.OrderManagement.MOrderLine>().FirstOrDefault(x =>
                                x.product__v == child.Product.Product.id &&
                                x.bundle_pack_name__v == child.OrderLine.bundle_pack_name__v
                        );

                    if (childModel != null)
                    {
                        processed.Add(childModel.id);
                        result = childModel.DiscardBeforeSave();
                        if (!result)
                            break;
                    }
                }

                // Every sibling copy that can be found loses its new flag together, so the kit's
                // components stay consistent within the delivery.
                if (result)
                {
                    foreach (var child in siblings)
                    {
                        var childModel = deliveryOrder.Children["order_lines__vr"]
                            .Cast<SeltaVo.Model.OrderManagement.MOrderLine>().FirstOrDefault(x =>
                                    x.product__v == child.Product.Product.id &&
                                    x.bundle_pack_name__v == child.OrderLine.bundle_pack_name__v
                            );

                        if (childModel != null)
                        {
                            childModel.IsNew_vod = false;
                        }
                    }
                }
            }
            else if (itemModel.DiscardBeforeSave())
            {
                itemModel.IsNew_vod = false;
            }
        }

        /// <summary>
        /// Marks every loaded delivery order as deleted in one transaction on a pooled connection,
        /// then calls the base delete.
        /// </summary>
        public override void Delete(bool goBack = false)
        {
            // Deliveries are reloaded first so that ones not yet loaded in memory are still
            // removed.
            LoadDeliveryOrders();

            bool ob_result = true;

            SQLiteConnectionWithLock sqlConn = DbFunc.NewPooledConn;

            using (sqlConn.Lock())
            {
                try
                {
                    sqlConn.BeginTransaction();

                    // Remove the deliveries.
                    if (_deliveryOrders != null)
                    {
                        foreach (SeltaVo.Model.OrderManagement.MOrder deliveryOrder in _deliveryOrders)
                        {
                            deliveryOrder.IsDeleted = true;
                            // ob_result is overwritten on each pass, so it holds the most recent
                            // save's result when finally chooses between commit and rollback.
                            ob_result = DataSvc.Save(deliveryOrder, null, sqlConn);
                        }
                    }
                }
                catch (SQLiteException)
                {
                    ob_result = false;
                }
                finally
                {
                    if (ob_result)
                    {
                        sqlConn.Commit();
                    }
                    else
                    {
                        sqlConn.Rollback();
                    }
                }
            }

            // The base delete runs whether the delivery transaction committed or rolled back.
            base.Delete(goBack);
        }

        #region Email Receipt

        /// <summary>
        /// Email address details for the account; the setter is private, so only VMOrder assigns
        /// them.
        /// </summary>
        public AccountEmailInfo AccountEmailInfo { get; private set; }

        /// <summary>
        /// True only when the approved email receipts setting is nonzero, both approved_document__v
        /// and multichannel_route__v are described in metadata, and request_receipt__v and
        /// receipt_email__v exist and are editable on order__v. The first failed check returns
        /// false.
        /// </summary>
        public bool IsEmailReceiptSupported
        {
            get
            {
                // Is the setting enabled
                if (TortenexSettings.GetIntegerWithDefault("enable_approved_email_receipts__v", null, null, 0, "approved_email_settings__v") == 0)
                    return false;

                // Do the objects required for email receipts exist?
                if (MetadataProvider.GetDescribeObjectResult("approved_document__v") == null)
                {
                    return false;
                }

                if (MetadataProvider.GetDescribeObjectResult("multichannel_route__v") == null)
                {
                    return false;
                }

                // Is request receipt field present and editable on order page
                global::Metadata.SeltaVo.Metadata.VaultObject.Field @field = MetadataProvider.GetObjectField("request_receipt__v", "order__v", true);
                if (@field == null || !@field.Editable)
                {
                    return false;
                }

                // Is receipt email present and editable on order page
                global::Metadata.SeltaVo.Metadata.VaultObject.Field emailfield = MetadataProvider.GetObjectField("receipt_email__v", "order__v", true);
                if (emailfield == null || !emailfield.Editable)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion
    }
}
