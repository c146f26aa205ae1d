/*
 * Works out split-delivery discounts and delivery limit checks for an order's lines, one delivery
 * date at a time. The Get methods total paid quantity and list amount per delivery index for a
 * line, brand or group. They then ask the order's rule set for matching quantity and list-amount
 * rules and append those rules, with any suggestion text, to the line's VMDeliveryDiscountDetails
 * for that date. The Set methods read those rule lists, fold each one into a single discount,
 * round it to the field's scale and decide whether it replaces the current discount.
 * RunNewSplitDeliveryRules clears the order's delivery errors and warnings, then re-runs the
 * order-level limit checks and the delivery date validation.
 */
using IDEOrderManagement.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Versioning;
using Tortenex.CrmDesktop.ViewModels.OrderManagement;
using SeltaVo.Model;
using SeltaVo.Utility;
using SeltaVo.View;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using static SeltaVo.ViewModel.OrderManagement.VMOrder;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        #region Delivery Discount

        /// <summary>
        /// Update the group delivery discount 
        /// </summary>
        internal void SetGroupDeliveryDiscounts(VMDeliveryDiscountDetails delDisDetails)
        {

            // Running combined discount for the group rules; it stays 0 when the list is empty,
            // and a 0 result is later stored as null.
            decimal discount = 0;
            // Largest per-rule discount cap seen so far; null means no group rule has set one.
            decimal? max_discount = null;


            // Field definition whose Scale gives the rounding precision; when it is null, the
            // discounts below are compared and stored unrounded.
            var discountScale = MetadataProvider.GetFieldDefn("order_line__v", "delivery_line_discount_rule__v", true);
            foreach (var rule in delDisDetails.GroupDiscountRules)
            {
            // When _levelRebateAddtion is 1, each rule applies to what remains after the earlier
            // ones, so 0.10 then 0.20 gives 0.10 + 0.90 × 0.20 = 0.28; otherwise the rates are
            // simply added, giving 0.30.
            if (_levelRebateAddtion == 1)
                discount += (Decimal.One - discount) * rule.DiscountOverride;
            else
                discount += rule.DiscountOverride;
            // Keeps the highest cap among the rules that have one; caps of 0.20, none and 0.35
            // leave 0.35.
            if (rule.discount_override_max__v != null)
                if (max_discount == null || (rule.discount_override_max__v.Value) > max_discount)
                    max_discount = rule.DiscountOverrideMax;
            }
            // Left null when no group rule carries a cap.
            delDisDetails.GroupMaxDiscountOverride = max_discount;

            // The rule value stored on the previous run, rounded with the same scale so that both
            // sides of the comparison below have equal precision.
            decimal? discountRule = delDisDetails.GroupDiscountRule;
            if (discountScale is not null)
            {
                // AwayFromZero rounds midpoints away from zero, so 0.125 at scale 2 becomes 0.13.
                discount = Math.Round(discount, discountScale.Scale, MidpointRounding.AwayFromZero);
                if (discountRule.HasValue)
                    discountRule = Math.Round(discountRule.Value, discountScale.Scale, MidpointRounding.AwayFromZero);
            }

            // GroupDiscount is overwritten in three cases: during a smart edit, when the rule
            // result differs from the last stored rule value, or, when not recalculating, when
            // ResetGroupOverrideDiscounts returns true. That call runs only when the first two
            // tests fail. In every other case the existing GroupDiscount, which may hold a manual
            // value, is kept. A zero result is stored as null.
            if (VMOrder.SmartEditInProgress)
                delDisDetails.GroupDiscount = discount == 0 ? null : discount;
            else if (discount != (discountRule ?? 0))
                delDisDetails.GroupDiscount = discount == 0 ? null : discount;
            else if (!VMOrder.Recalculate &&  delDisDetails.ResetGroupOverrideDiscounts())
                delDisDetails.GroupDiscount = discount == 0 ? null : discount;

            // Always records the new rule result so the next run can tell whether the rules
            // changed; zero again becomes null.
            delDisDetails.GroupDiscountRule = discount == 0 ? null : discount;

        }

        /// <summary>
        /// Update brand delviery discount
        /// </summary>
         internal void SetBrandDeliveryDiscounts(VMDeliveryDiscountDetails delDisDetails)
        {

            // The same folding as in SetGroupDeliveryDiscounts, applied here to
            // BrandDiscountRules.
            decimal discount = 0;
            decimal? max_discount = null;

            // Brand discounts take their rounding scale from the brand discount rule field rather
            // than the line discount field.
            var discountScale = MetadataProvider.GetFieldDefn("order_line__v", "delivery_brand_discount_rule__v", true);

            foreach (var rule in delDisDetails.BrandDiscountRules)
            {
                // Compounding or additive combination, chosen by _levelRebateAddtion exactly as
                // for groups.
                if (_levelRebateAddtion == 1)
                    discount += (Decimal.One - discount) * rule.DiscountOverride;
                else
                    discount += rule.DiscountOverride;
                // Keeps the largest brand cap.
                if (rule.discount_override_max__v != null)
                    if ((max_discount == null) || (rule.discount_override_max__v > max_discount))
                        max_discount = rule.DiscountOverrideMax;
            }
            // Unlike the group result, an absent cap becomes 1 here rather than null.
            delDisDetails.BrandMaxDiscountOverride = max_discount ?? Decimal.One;

            // Previous stored brand rule value, rounded alongside the new result so the two can be
            // compared.
            decimal? discountRule = delDisDetails.BrandDiscountRule;
            if (discountScale is not null)
            {
                discount = Math.Round(discount, discountScale.Scale, MidpointRounding.AwayFromZero);
                if (discountRule.HasValue)
                    discountRule = Math.Round(discountRule.Value, discountScale.Scale, MidpointRounding.AwayFromZero);
            }

			// The same three-way decision as for groups, with ResetBrandOverrideDiscounts as the
			// last test; otherwise BrandDiscount is left untouched.
			if (VMOrder.SmartEditInProgress)
                delDisDetails.BrandDiscount = discount == 0 ? null : discount;
            else if (discount != (discountRule ?? 0))
                delDisDetails.BrandDiscount = discount == 0 ? null : discount;
            else if (!VMOrder.Recalculate && delDisDetails.ResetBrandOverrideDiscounts())
                delDisDetails.BrandDiscount = discount == 0 ? null : discount;


            // Stores the new brand rule result for the next comparison.
            delDisDetails.BrandDiscountRule = discount == 0 ? null : discount;

        }
          
         /// <summary>
         /// Update product discount
         /// </summary>
         internal void SetProductDeliveryDiscounts(VMDeliveryDiscountDetails delDisDetails)
        {

            // MaxDiscountOverride starts at 1 and MinNetPriceOverride at null; these defaults
            // remain when no product rule carries a net price floor or a discount cap.
            int discount = 1;
            delDisDetails.MinNetPriceOverride = null;
            delDisDetails.MaxDiscountOverride = discount;

            // Combined product rule discount, built the same way as the group and brand totals.
            decimal txDiscount = 0;
            // The single rule whose limit becomes the line's override.
            OrderRule? rule_for_override = null;

            var discountScale = MetadataProvider.GetFieldDefn("order_line__v", "delivery_line_discount_rule__v", true);
            foreach (var rule in delDisDetails.ProductDiscountRules)
            {
                if (_levelRebateAddtion == 1)
                    txDiscount += (Decimal.One - txDiscount) * rule.DiscountOverride;
                else
                     txDiscount += rule.DiscountOverride;

                // Rules with neither a net price floor nor a discount cap still add their
                // discount, but they cannot become the override rule.
                if (rule.net_price_min__v == null && rule.discount_override_max__v == null)
                    continue;

                // A later rule replaces the candidate when the candidate's NetPriceMin is greater,
                // so the rule with the lowest NetPriceMin wins; on a tie the first rule seen
                // stays.
                if (rule_for_override == null || rule_for_override.NetPriceMin > rule.NetPriceMin)
                    rule_for_override = rule;
            }
            //if override is present, only reason it to use net_price_min__v
            if (rule_for_override != null)
            {
                // On the chosen rule, a net price floor takes precedence over a discount cap, and
                // setting one override clears the other.
                if (rule_for_override.net_price_min__v != null)
                {
                    delDisDetails.MinNetPriceOverride = rule_for_override.net_price_min__v.Value;
                    delDisDetails.MaxDiscountOverride = null;
                }
                else if (rule_for_override.discount_override_max__v != null)
                {
                  // Reached only when the chosen rule has a cap but no floor.
                  delDisDetails.MaxDiscountOverride = rule_for_override.discount_override_max__v.Value;
                    delDisDetails.MinNetPriceOverride = null;
                }
            }

            // Caps the combined product discount at 1; additive rules such as 0.6 and 0.5 would
            // otherwise give 1.1.
            if (txDiscount > Decimal.One)
                txDiscount = Decimal.One;

            // Previous product rule value, rounded with the same scale as the new total before the
            // two are compared.
            decimal? discountRule = delDisDetails.ProductDiscountRule;
            if (discountScale is not null)
            {
                txDiscount = Math.Round(txDiscount, discountScale.Scale, MidpointRounding.AwayFromZero);
                if (discountRule.HasValue)
                    discountRule = Math.Round(discountRule.Value, discountScale.Scale, MidpointRounding.AwayFromZero);
            }

			// The same update decision as at the other levels, with ResetOverrideDiscounts as the
			// last test.
			if (VMOrder.SmartEditInProgress )
                delDisDetails.ProductDiscount = txDiscount == 0 ? null : txDiscount;
			else if (txDiscount != (discountRule ?? 0))
                delDisDetails.ProductDiscount = txDiscount == 0 ? null : txDiscount;
            else if (!VMOrder.Recalculate && delDisDetails.ResetOverrideDiscounts())
                delDisDetails.ProductDiscount = txDiscount == 0 ? null : txDiscount;

            // Saved for the next comparison; zero becomes null.
            delDisDetails.ProductDiscountRule = txDiscount == 0 ? null : txDiscount;
        }

        /// <summary>
        /// Retrieve product based split delivery discounts
        /// </summary>
        internal void GetProductDeliveryDiscountRules()
        {
            //  Each order line can have:
            //       rules based on quantity and entity (brand or product)
            //       rules based on amount and entity (brand or product)
            //

            //  If there were no delivery dates... there would be no reason AT ALL to run this stuff.
            VMOrder order = VMOrder;
            // Without delivery dates there are no per-delivery totals or details to fill, so the
            // method returns at once.
            if (order.DeliveryDates.Count == 0)
                return;

            // Dates in delivery index order, passed to every rule lookup together with the totals.
            var deliveryDates = order.DeliveryDates.Select(x => x.Date).ToList();
            // Each line is judged on its own quantities and amounts, unlike the brand and group
            // methods, which total across lines.
            foreach (VMOrderLine currentOrderLine in order.SafeOrderLines)
            {
                // Per-index lists hold one entry for every delivery date, and a missing split
                // becomes 0. With three dates and SplitPaidQuantity {0: 10, 2: 5}, the quantity
                // list is [10, 0, 5].
                List<decimal> deliveryTotalQuantity = new List<decimal>();
                List<decimal> deliveryTotalAmount = new List<decimal>();
                for (int deliveryIndex = 0; deliveryIndex < order.DeliveryDates.Count; deliveryIndex++)
                {
                    if (currentOrderLine.SplitListAmount.TryGetValue(deliveryIndex, out var listValue))
                        deliveryTotalAmount.Add(listValue);
                    else
                        deliveryTotalAmount.Add(0);
                    
                    if (currentOrderLine.SplitPaidQuantity.TryGetValue(deliveryIndex, out var quantityValue))
                        deliveryTotalQuantity.Add(quantityValue);
                    else
                        deliveryTotalQuantity.Add(0);
                }


                for (int deliveryIndex = 0; deliveryIndex < order.DeliveryDates.Count; deliveryIndex++)
                {
                    DeliveryDate deliveryDate = order.DeliveryDates[deliveryIndex];

                    // Details are matched by DeliveryDate, so a line without details for this date
                    // gets no rules for it.
                    VMDeliveryDiscountDetails delDisDetails = currentOrderLine.SplitDeliveryDiscountDetails.FirstOrDefault(x=> x.DeliveryDate == deliveryDate);
                    if (delDisDetails == null) continue;

                    string ruleUsed;
                    OrderRule? rule;

                    // Looks up a quantity-based product rule for this delivery index; the
                    // suggestion text in ruleUsed is added only when it is non-empty.
                    rule = order.Rules.GetDeliveryDiscountRule(RulesForOrder.DeliveryDiscountRuleType.ProductQuantity, currentOrderLine.Product.Product.id, deliveryIndex, deliveryTotalQuantity, deliveryDates, out ruleUsed);
                    if (rule != null)
                    {
                        delDisDetails.ProductDiscountRules.Add(rule);
                        if (!string.IsNullOrEmpty(ruleUsed))
                            delDisDetails.ProductSuggestions.Add(ruleUsed);
                    }
                    // The list-amount rule is looked up independently, so one delivery can gain
                    // both rules. The lists are only appended to here; SetProductDeliveryDiscounts
                    // later combines them.
                    rule = order.Rules.GetDeliveryDiscountRule(RulesForOrder.DeliveryDiscountRuleType.ProductListAmt, currentOrderLine.Product.Product.id, deliveryIndex, deliveryTotalAmount, deliveryDates, out ruleUsed);
                    if (rule != null)
                    {
                        delDisDetails.ProductDiscountRules.Add(rule);
                        if (!string.IsNullOrEmpty(ruleUsed))
                            delDisDetails.ProductSuggestions.Add(ruleUsed);
                    }
                }
            }
        }
        /// <summary>
        /// Retrieve brand based delevery discounts
        /// </summary>
        internal void GetBrandDeliveryDiscountRules(HashSet<string> brands)
        {
            VMOrder order = VMOrder;

            // The method returns at once when there are no delivery dates.
            if (order.DeliveryDates.Count == 0)
                return;

            var deliveryDates = order.DeliveryDates.Select(x => x.Date).ToList();

            foreach (var brandId in brands)
            {
                // Brand ids with no entry in BrandDiscounts are ignored.
                OrderBrand currentOrderBrand = order.BrandDiscounts.FirstOrDefault(x=> x.Brand.id == brandId);

                if (currentOrderBrand != null)
                {
                    List<decimal> deliveryTotalQuantity = new List<decimal>();
                    List<decimal> deliveryTotalAmount = new List<decimal>();

                    // Pre-sizes both totals to one zero per delivery date so that the lines below
                    // can add into them by index.
                    for (int i = 0; i < order.DeliveryDates.Count; i++)
                    {
                        deliveryTotalQuantity.Add(0);
                        deliveryTotalAmount.Add(0);
                    }

                    // Sums every line of the brand per delivery; lines with quantities [4, 6] and
                    // [1, 0] give [5, 6].
                    foreach (VMOrderLine currentOrderLine in currentOrderBrand.Lines)
                    {
                        for (int deliveryIndex = 0; deliveryIndex < order.DeliveryDates.Count; deliveryIndex++)
                        {
                            if (currentOrderLine.SplitListAmount.TryGetValue(deliveryIndex, out var listValue))
                                deliveryTotalAmount[deliveryIndex] += listValue;

                            if (currentOrderLine.SplitPaidQuantity.TryGetValue(deliveryIndex, out var quantityValue))
                                deliveryTotalQuantity[deliveryIndex] += quantityValue;
                        }
                    }


                    for (int deliveryIndex = 0; deliveryIndex < order.DeliveryDates.Count; deliveryIndex++)
                    {
                        DeliveryDate deliveryDate = order.DeliveryDates[deliveryIndex];

                        OrderRule? rule;
                        string ruleUsed;

                        // Both rule lookups use the brand totals, not any single line's values.
                        rule = order.Rules.GetDeliveryDiscountRule(RulesForOrder.DeliveryDiscountRuleType.BrandQuantity, currentOrderBrand.Brand.id, deliveryIndex, deliveryTotalQuantity, deliveryDates, out ruleUsed);
                        OrderRule? rule2 = order.Rules.GetDeliveryDiscountRule(RulesForOrder.DeliveryDiscountRuleType.BrandListAmt, currentOrderBrand.Brand.id, deliveryIndex, deliveryTotalAmount, deliveryDates, out var ruleUsed2);
                        // When either rule matches, it is added to every brand line that has
                        // details for this date, so all of those lines share the same brand rules.
                        if (rule != null || rule2 != null)
                        {
                            foreach (VMOrderLine currentOrderLine in currentOrderBrand.Lines)
                            {
                                VMDeliveryDiscountDetails delDisDetails = currentOrderLine.SplitDeliveryDiscountDetails.FirstOrDefault(x => x.DeliveryDate == deliveryDate);
                                if (delDisDetails == null) continue;

                                if (rule != null)
                                {
                                    delDisDetails.BrandDiscountRules.Add(rule);
                                    if (!string.IsNullOrEmpty(ruleUsed))
                                        delDisDetails.BrandSuggestions.Add(ruleUsed);
                                }

                                if (rule2 != null)
                                {
                                    delDisDetails.BrandDiscountRules.Add(rule2);
                                    if (!string.IsNullOrEmpty(ruleUsed2))
                                        delDisDetails.BrandSuggestions.Add(ruleUsed2);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// retrieve group based delivery discounts
        /// </summary>
        internal void GetGroupDeliveryDiscountRules(HashSet<string> groups)
        {
            // Same as the brand stuff, but obviously for groups.

            VMOrder order = VMOrder;
            if (order.DeliveryDates.Count == 0)
                return;

            var deliveryDates = order.DeliveryDates.Select(x => x.Date).ToList();

            foreach (var groupId in groups)
            {
                OrderGroup? currentOrderGroup;
                // Group ids missing from GroupDiscounts are skipped.
                if (!order.GroupDiscounts.TryGetValue(groupId, out currentOrderGroup))
                    continue;

                if (currentOrderGroup != null)
                {
                    List<decimal> deliveryTotalQuantity = new List<decimal>();
                    List<decimal> deliveryTotalAmount = new List<decimal>();

                    for (int i = 0; i < order.DeliveryDates.Count; i++)
                    {
                        deliveryTotalQuantity.Add(0);
                        deliveryTotalAmount.Add(0);
                    }

                    // Totals include every line listed under the group.
                    foreach (VMOrderLine currentOrderLine in currentOrderGroup.Lines)
                    {
                        for (int deliveryIndex = 0; deliveryIndex < order.DeliveryDates.Count; deliveryIndex++)
                        {
                            if (currentOrderLine.SplitListAmount.TryGetValue(deliveryIndex, out var listValue))
                                deliveryTotalAmount[deliveryIndex] += listValue;

                            if (currentOrderLine.SplitPaidQuantity.TryGetValue(deliveryIndex, out var quantityValue))
                                deliveryTotalQuantity[deliveryIndex] += quantityValue;
                        }
                    }


                    for (int deliveryIndex = 0; deliveryIndex < order.DeliveryDates.Count; deliveryIndex++)
                    {
                        DeliveryDate deliveryDate = order.DeliveryDates[deliveryIndex];

                        string ruleUsed;
                        OrderRule? rule;
                        OrderRule? rule2;

                        // Group quantity and list-amount rules are looked up against the group
                        // totals for this delivery index.
                        rule = order.Rules.GetDeliveryDiscountRule(RulesForOrder.DeliveryDiscountRuleType.GroupQuantity, currentOrderGroup.Group.id, deliveryIndex, deliveryTotalQuantity, deliveryDates, out ruleUsed);
                        rule2= order.Rules.GetDeliveryDiscountRule(RulesForOrder.DeliveryDiscountRuleType.GroupListAmt, currentOrderGroup.Group.id, deliveryIndex, deliveryTotalAmount, deliveryDates,  out var ruleUsed2);

                        if (rule != null || rule2 != null)
                        {
                            foreach (VMOrderLine currentOrderLine in currentOrderGroup.Lines)
                            {
                                // Lines whose product_group__v names another group do not receive
                                // this group's rules, although their amounts are still counted in
                                // the totals above. Lines with no group value do receive them.
                                if (!string.IsNullOrEmpty(currentOrderLine.OrderLine.product_group__v))
                                    if (currentOrderLine.OrderLine.product_group__v != currentOrderGroup.Group.id)
                                        continue;

                                VMDeliveryDiscountDetails delDisDetails = currentOrderLine.SplitDeliveryDiscountDetails.FirstOrDefault(x => x.DeliveryDate == deliveryDate);
                                if (delDisDetails == null) continue;

                                if (rule != null)
                                {
                                    delDisDetails.GroupDiscountRules.Add(rule);
                                    if (!string.IsNullOrEmpty(ruleUsed))
                                        delDisDetails.GroupSuggestions.Add(ruleUsed);
                                }
                                if (rule2 != null)
                                {
                                    delDisDetails.GroupDiscountRules.Add(rule2);
                                    if (!string.IsNullOrEmpty(ruleUsed2))
                                        delDisDetails.GroupSuggestions.Add(ruleUsed2);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Multi Discount and Delivery
        /// <summary>
        /// Check delivery dates to cover validation and net and list price amounts
        /// </summary>
        internal void RunNewSplitDeliveryRules()
        {
            // Errors and warnings are cleared first, so an order that no longer qualifies for the
            // checks below is left with none.
            VMOrder.DeliveryRecordErrors.Clear();
            VMOrder.DeliveryWarnings.Clear();
            VMOrder.OrderDeliveryLimitWarning.Clear();

            // The checks run for delivery orders and for any order that has delivery dates.
            if(_order.delivery_order__v || VMOrder.DeliveryDates.Count > 0)
            {
                RunOrderDeliveryLimits();

                CheckDeliveryDates();
                
            }
        }
        /// <summary>
        ///  Get Delivery Limits for Orders
        /// </summary>
        internal void RunOrderDeliveryLimits()
        {

            // Delivery orders are checked once against whole-order totals; all other orders are
            // checked per delivery date in the else branch.
            if (_order.delivery_order__v)
            {
                // Looks like the whole order gets handled in 1 transaction, so just look at it as simple as that.
                long totalOrderQuantity = VMOrder.OrderLines.Sum(x => x.UseAmountForTotal() ? x.OrderLine.LineQuantity : 0);
                // Reset the order delivery limit
                VMOrder.DeliveryQtyLimit = null;

                // Each limit property is set to its rule only when the total is out of range;
                // otherwise it stays null after the reset.
                var orderDelQtyLimit = VMOrder.Rules.GetDeliveryOrderQuantityLimit();
                
                // Out of range means below quantity_min__v, or above quantity_max__v when a
                // maximum is set, because && binds before ||. With a minimum of 10 and a maximum
                // of 50, totals of 5 and 60 are flagged and 30 is not.
                if (orderDelQtyLimit != null)
                {
                    // Check if the limit is null and check if it is less than.
                    if (totalOrderQuantity < orderDelQtyLimit.quantity_min__v || orderDelQtyLimit.quantity_max__v != null && totalOrderQuantity > orderDelQtyLimit.quantity_max__v)
                        VMOrder.DeliveryQtyLimit = orderDelQtyLimit;
                }

                VMOrder.DeliveryListAmtLimit = null;
                var orderDelListAmtLimit = VMOrder.Rules.GetDeliveryOrderListValueLimit();
                // The list limit uses the order's own list amount field rather than a sum over
                // lines.
                decimal orderListAmtLimit = _order.order_list_amount__v;
                if (orderDelListAmtLimit != null)
                {
                    if (orderListAmtLimit < orderDelListAmtLimit.quantity_min__v || orderDelListAmtLimit.quantity_max__v != null && orderListAmtLimit > orderDelListAmtLimit.quantity_max__v)
                        VMOrder.DeliveryListAmtLimit = orderDelListAmtLimit;
                }
                VMOrder.DeliveryNetAmtLimit = null;

                var orderDelNetAmtLimit = VMOrder.Rules.GetDeliveryOrderNetValueLimit();
                // The net value limit is checked only when the order has lines.
                if (orderDelNetAmtLimit != null && VMOrder.OrderLines.Count > 0)
                {
                    // The net amount sums the lines where UseAmountForDiscount is true, which is a
                    // different filter from the one used for the quantity total.
                    decimal netAmount = VMOrder.OrderLines.Sum(line => line.UseAmountForDiscount() ? line.OrderLine.net_amount__v : 0);

                    if (netAmount < orderDelNetAmtLimit.quantity_min__v || orderDelNetAmtLimit.quantity_max__v != null && netAmount > orderDelNetAmtLimit.quantity_max__v)
                        VMOrder.DeliveryNetAmtLimit = orderDelNetAmtLimit;
                }
            }
            else
            {
                // Go through each line in the order, then add any warnings to the deliveryDates.
                for (int deliveryIndex = 0; deliveryIndex < VMOrder.DeliveryDates.Count; deliveryIndex++)
                {
                    // Fresh totals are started for each delivery index.
                    long totalOrderDeliveryQuantity = 0;
                    decimal totalOrderDeliveryNetAmt = decimal.Zero;
                    decimal totalOrderDeliveryListAmt = decimal.Zero;

                    // Deliveries without a date all key their warnings under DateTime.MinValue.
                    DateTime ruleDate = DateTime.MinValue;
                    if (VMOrder.DeliveryDates[deliveryIndex].Date != null)
                    {
                        ruleDate = VMOrder.DeliveryDates[deliveryIndex].Date.Value;
                    }

                    // Loop over every OrderLine, calculate total order
                    foreach (var line in VMOrder.SafeOrderLines)
                    {
                        if (line.UseAmountForTotal())
                        {
                            // When split manual free goods are off, free goods are taken out of
                            // the delivery quantity, so 12 split units with 2 free count as 10.
                            if (this.VMOrder.IsSplitManualFreeGoodsEnabled == false && line.SplitFreeGoods.ContainsKey(deliveryIndex))
                                totalOrderDeliveryQuantity += line.SplitQuantity[deliveryIndex] - line.SplitFreeGoods[deliveryIndex];
                            else
                                totalOrderDeliveryQuantity += line.SplitQuantity[deliveryIndex];

                            // A missing list or net split adds nothing to the totals.
                            if (line.SplitListAmount.ContainsKey(deliveryIndex))
                                totalOrderDeliveryListAmt += line.SplitListAmount[deliveryIndex];

                            if (line.SpiltNeAmount.ContainsKey(deliveryIndex))
                                totalOrderDeliveryNetAmt += line.SpiltNeAmount[deliveryIndex];
                        }
                    }

                    // The same three order limits as in the delivery-order branch, applied here to
                    // this delivery's totals.
                    OrderRule rule;

                    rule = VMOrder.Rules.GetDeliveryOrderQuantityLimit();
                    if (rule != null)
                    {
                        if (totalOrderDeliveryQuantity < rule.quantity_min__v || rule.quantity_max__v != null && totalOrderDeliveryQuantity > rule.quantity_max__v)
                        {
                            // Warnings are grouped by delivery date in a set, so a rule is
                            // recorded at most once per date, even when several undated deliveries
                            // share MinValue.
                            if (!VMOrder.OrderDeliveryLimitWarning.ContainsKey(ruleDate))
                                VMOrder.OrderDeliveryLimitWarning[ruleDate] = new HashSet<OrderRule>();
                            VMOrder.OrderDeliveryLimitWarning[ruleDate].Add(rule);
                        }
                    }

                    rule = VMOrder.Rules.GetDeliveryOrderNetValueLimit();
                    if (rule != null)
                    {
                        if (totalOrderDeliveryNetAmt < rule.quantity_min__v || rule.quantity_max__v != null && totalOrderDeliveryNetAmt > rule.quantity_max__v)
                        {
                            if (!VMOrder.OrderDeliveryLimitWarning.ContainsKey(ruleDate))
                                VMOrder.OrderDeliveryLimitWarning[ruleDate] = new HashSet<OrderRule>();
                            VMOrder.OrderDeliveryLimitWarning[ruleDate].Add(rule);
                        }
                    }

                    rule = VMOrder.Rules.GetDeliveryOrderListValueLimit();
                    if (rule != null)
                    {
                        if (totalOrderDeliveryListAmt < rule.quantity_min__v || rule.quantity_max__v != null && totalOrderDeliveryListAmt > rule.quantity_max__v)
                        {
                            if (!VMOrder.OrderDeliveryLimitWarning.ContainsKey(ruleDate))
                                VMOrder.OrderDeliveryLimitWarning[ruleDate] = new HashSet<OrderRule>();
                            VMOrder.OrderDeliveryLimitWarning[ruleDate].Add(rule);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Validate the delivery dates of the order lines
        /// </summary>
        internal void CheckDeliveryDates()
        {
           
            // Time window warnings are cleared even when no validation follows.
            ClearDeliveryTimeWindowWarnings();

            // Validation runs when the order is a delivery order, has an order-level delivery
            // date, or has split delivery dates.
            if (_order.delivery_order__v || _order.delivery_date__v != null || VMOrder.DeliveryDates.Count > 0)
            {
                HashSet<VMOrderLine> linesForCheck = new HashSet<VMOrderLine>();

                foreach (var line in VMOrder.SafeOrderLines)
                {
                    // Bundle pack lines are left out of validation.
                    if (line.IsBundlePack == false)
                        linesForCheck.Add(line);
                }

                // We've got the lines. NOW check the delivery dates.
                ValidateDeliveryDates(linesForCheck);
            }
        }

        /// <summary>
        /// Calculate the Delivery Order Line
        /// </summary>
        /// <param name="line"></param>
        internal void CalculateDeliveryOrderLine(VMOrderLine line)
        {
            // Recomputes the line's list amount, then its net amount rule value, then its net
            // amount; both net steps receive the engine's total-price rounding flag and currency
            // scale.
            line.CalculateListAmount();
            line.CalculateNetAmountRule(_roundOnTotalPrice, _currencyRoundingScale);
            line.CalculateNetAmount(_roundOnTotalPrice, _currencyRoundingScale);
        }
        #endregion

    }
}
