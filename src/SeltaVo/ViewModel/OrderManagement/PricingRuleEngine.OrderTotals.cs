/*
 * Computes order and delivery totals for the pricing engine and refreshes the delivery rule
 * messages. MemoryCalculateDeliveryOrderLine recalculates the amounts on one line of a separate
 * delivery order. SumMemoryTotal then rolls the matched delivery lines up into that delivery
 * order's header fields. SumOrderTotal does the same roll-up for the main order from the
 * view-model lines, and also spreads each line's quantity, free goods, list price and net price
 * across the delivery dates. RunOldSplitDeliveryRules clears the delivery errors and warnings,
 * runs the limit and date checks, then copies the rule results back without repeating per-date
 * messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Utility;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.Model.VExpression;
using MelneDor.Common;
using SeltaVo.ViewModel.OrderManagement.OrderRate;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        /// <summary>
        /// Finds the delivery line with the same product id and bundle pack name as the view-model
        /// line, then recalculates its list amount, rule net amount and net amount, in that order.
        /// Kit and bundle pack lines are skipped, and a line with no match leaves the delivery
        /// order unchanged.
        /// </summary>
        internal void MemoryCalculateDeliveryOrderLine(VMOrderLine line, MOrder deliveryOrder)
        {
            if (line is VMKitOrderLine || line is VMBundlePackOrderLine) return;

            // FirstOrDefault means only the first match is recalculated, so a second delivery line
            // with the same product and bundle pack name keeps its old amounts.
            MOrderLine deliveryRecord = deliveryOrder.Children["order_lines__vr"].Cast<MOrderLine>().FirstOrDefault(x => x.product__v == line.Product.Product.id && x.bundle_pack_name__v == line.OrderLine.bundle_pack_name__v);
            if (deliveryRecord != null)
            {
                deliveryRecord.CalculateListAmount();
                deliveryRecord.CalculateNetAmountRule(_roundOnTotalPrice, _currencyRoundingScale);
                deliveryRecord.CalculateNetAmount(_roundOnTotalPrice, _currencyRoundingScale, line.UseAmountForDiscount());
            }            
        }

        /// <summary>
        /// Sums only the delivery lines that match a view-model line counted toward the total; a
        /// delivery line with no such match adds nothing. It reads the stored amounts, so the
        /// totals reflect MemoryCalculateDeliveryOrderLine only if that ran on each line first.
        /// </summary>
        private void SumMemoryTotal(MOrder deliveryOrder)
        {
            long orderQuantity = 0;
            long orderFreeGoods = 0;
            decimal orderNetAmount = 0;
            decimal orderListAmount = 0;
            decimal orderNetAmountRule = 0;
            // Profit stays null until some summed line has a profit, so an order with no profits
            // reports null rather than zero.
            decimal? orderTotalProfit = null;

            for (int i = 0; i < VMOrder.OrderLines.Count; i++)
            {
                VMOrderLine vmline = VMOrder.OrderLines[i];
                if (vmline.UseAmountForTotal())
                {
                    MOrderLine deliveryRecord = deliveryOrder.Children["order_lines__vr"].Cast<MOrderLine>().FirstOrDefault(x => x.product__v == vmline.Product.Product.id && x.bundle_pack_name__v == vmline.OrderLine.bundle_pack_name__v);
                    if (deliveryRecord != null)
                    {
                        orderQuantity += deliveryRecord.LineQuantity;
                        orderFreeGoods += deliveryRecord.free_goods__v;
                        orderListAmount += deliveryRecord.list_amount__v;
                        orderNetAmount += deliveryRecord.net_amount__v;
                        orderNetAmountRule += deliveryRecord.net_amount_rule__v;
                        if (deliveryRecord.profit__v != null)
                        {
                            orderTotalProfit = (orderTotalProfit ?? decimal.Zero) + deliveryRecord.profit__v.Value;
                        }
                    }
                }             
            }

            deliveryOrder.order_free_goods__v = orderFreeGoods;
            deliveryOrder.order_total_quantity__v = orderQuantity;
            deliveryOrder.order_list_amount__v = orderListAmount;
            deliveryOrder.order_net_amount__v = orderNetAmount;
            deliveryOrder.order_net_amount_rule__v = orderNetAmountRule;
            deliveryOrder.order_total_profit__v = orderTotalProfit;
        }

      

        private void SumOrderTotal()
        {
            long orderQuantity = 0;
            long orderFreeGoods = 0;
            decimal orderNetAmount = 0;
            decimal orderListAmount = 0;
            decimal orderNetAmountRule = 0;
            decimal? orderTotalProfit = null;

            // Setup the delivery totals
            for (int j = 0; j < VMOrder.DeliveryDates.Count; j++)
            {
                // Each date is zeroed here because the loop below only adds to it with +=.
                VMOrder.DeliveryDates[j].DeliveryFreeGoods = 0;
                VMOrder.DeliveryDates[j].DeliveryQuantity = 0;
                VMOrder.DeliveryDates[j].DeliveryListPrice = 0;
                VMOrder.DeliveryDates[j].DeliveryNetPrice = 0;
            }

            for (int i = 0; i < VMOrder.OrderLines.Count; i++)
            {
                VMOrderLine line = VMOrder.OrderLines[i];
                if (line.UseAmountForTotal())
                {
                    if (line.SplitQuantity.Count < VMOrder.DeliveryDates.Count)
                    {
                        // Calls the indexer setter with its current value when SplitQuantity has
                        // fewer entries than there are delivery dates. The loop below reads
                        // SplitQuantity at every delivery index.
                        line[0] = line[0];
                    }

                    orderQuantity += line.OrderLine.LineQuantity;
                    orderFreeGoods += line.OrderLine.free_goods__v;
                    orderListAmount += line.OrderLine.list_amount__v;
                    orderNetAmount += line.OrderLine.net_amount__v;
                    orderNetAmountRule += line.OrderLine.net_amount_rule__v;
                    if (line.OrderLine.profit__v != null)
                    {
                        orderTotalProfit = (orderTotalProfit ?? decimal.Zero) + line.OrderLine.profit__v.Value;
                    }

                    // Without manual free-goods splitting, the line's free goods fill the dates in
                    // turn. For example, with 5 free goods and splits of 3 then 4, the first date
                    // gets 3 free and 0 paid, and the second gets 2 free and 2 paid. With manual
                    // splitting, all of the split quantity counts as paid and the free goods come
                    // from SplitFreeGoods.
                    int freeGoodRemaining = line.OrderLine.free_goods__v;
                    if (VMOrder.IsSplitManualFreeGoodsEnabled)
                    {
                        freeGoodRemaining = 0;
                    }

                    // The order of the indexes from GetDeliveryDateFreeGoodOrder decides which
                    // dates take the free goods first.
                    foreach (var deliveryIndex in VMOrder.GetDeliveryDateFreeGoodOrder())
                    {
                        int n = 0;

                        if (VMOrder.IsSplitManualFreeGoodsEnabled)
                        {
                            n = (int)line.SplitQuantity[deliveryIndex];
                            VMOrder.DeliveryDates[deliveryIndex].DeliveryFreeGoods += line.SplitFreeGoods[deliveryIndex];
                        }
                        else
                        {
                            int maxQuantity = (int)line.SplitQuantity[deliveryIndex];
                            int tempFG = 0;

                            if (maxQuantity > 0)
                            {
                                tempFG = Math.Min(maxQuantity, freeGoodRemaining);
                                VMOrder.DeliveryDates[deliveryIndex].DeliveryFreeGoods += tempFG;
                            }
                            // A date with zero or negative quantity takes no free goods, so the
                            // remainder carries on to the next date.
                            freeGoodRemaining -= tempFG;
                            n = maxQuantity - tempFG;
                        }                     

                        // A total discount of 0.1 gives a scale of 0.9 on the rule list price.
                        decimal discountScale = 1 - line.OrderLine.total_discount__v;
                        VMOrder.DeliveryDates[deliveryIndex].DeliveryQuantity += n;
                        VMOrder.DeliveryDates[deliveryIndex].DeliveryListPrice += n * line.OrderLine.list_price_rule__v;

                        // The two rounding modes can differ. With a price of 1.005, n = 3, no
                        // discount and scale 2, rounding the total gives 3.015 → 3.02, while
                        // rounding the unit price gives 1.01 × 3 = 3.03.
                        if (_roundOnTotalPrice)
                        {
                            VMOrder.DeliveryDates[deliveryIndex].DeliveryNetPrice += Math.Round(line.OrderLine.list_price_rule__v * n * discountScale, _currencyRoundingScale, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            VMOrder.DeliveryDates[deliveryIndex].DeliveryNetPrice += Math.Round(line.OrderLine.list_price_rule__v * discountScale, _currencyRoundingScale, MidpointRounding.AwayFromZero) * n;
                        }
                    }
                    // Runs after this line's amounts have been added to every delivery date.
                    line.CalcSplitPrices();
                }
            }

            // Order totals
            _order.order_free_goods__v = orderFreeGoods;
            _order.order_total_quantity__v = orderQuantity;            
            _order.order_list_amount__v = orderListAmount;
            _order.order_net_amount__v = orderNetAmount;
            _order.order_net_amount_rule__v = orderNetAmountRule;
            _order.order_total_profit__v = orderTotalProfit;
        }

        

        /// <summary>
        /// Clears every error and warning list first, so the results reflect only this run.
        /// </summary>
        internal void RunOldSplitDeliveryRules()
        {
            VMOrder.DeliveryRecordErrors.Clear();
            VMOrder.DeliveryWarnings.Clear();
           
            VMOrder.OrderDeliveryLimitWarning.Clear();
            ClearDeliveryTimeWindowWarnings();

            RunOrderDeliveryLimits();

            // A HashSet passes each non-bundle-pack line to ValidateDeliveryDates only once, even
            // if SafeOrderLines lists it more than once.
            var orderLines = new HashSet<VMOrderLine>();

            foreach (VMOrderLine line in VMOrder.SafeOrderLines)
            {
                if (!line.IsBundlePack)
                {
                    orderLines.Add(line);
                }
            }

            ValidateDeliveryDates(orderLines);

            DeliveryRulesResults results = VMOrder.CheckDeliveryRules(false);

            // Generic messages are added without a duplicate check, unlike the per-date messages
            // below.
            foreach (var item in results.GenericDeliveryErrors)
            {
                VMOrder.DeliveryRecordErrors.Add(item);                
            }

            foreach (var item in results.GenericDeliveryWarnings)
            {
                VMOrder.DeliveryWarnings.Add(item);
            }

            // Sorting by Item1 lists the per-date errors in that key's order. The Contains check
            // keeps a message shared by several dates from appearing twice, including one already
            // added as a generic error.
            foreach (var item in results.DeliveryDateErrors.OrderBy(x => x.Item1).ToList())
            {
                // Dont add same delivery line errors multiple times
                if (!VMOrder.DeliveryRecordErrors.Contains(item.Item2))
                {
                    VMOrder.DeliveryRecordErrors.Add(item.Item2);
                }
            }

            // Uses the same ordering and duplicate rule as the errors above, applied to the
            // warning list.
            foreach (var item in results.DeliveryDateWarnings.OrderBy(x => x.Item1).ToList())
            {
                // Don't add same delivery line exceptions multiple times
                if (!VMOrder.DeliveryWarnings.Contains(item.Item2))
                {
                    VMOrder.DeliveryWarnings.Add(item.Item2);
                }
            }            
        }


    }
}
