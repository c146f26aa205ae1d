/*
 * Recomputes order-level and brand-level pricing rules on VMOrder. The cross-product-limit pass
 * clears earlier results and groups the limit rules by their product and comparison settings. In
 * each group it takes the first rule whose comparison total falls inside its range. It flags that
 * rule on the order and on lines when the rule product's own total lies outside the product
 * limits. The net-amount pass sums rule net amounts into a single order rule, and each brand pass
 * rebuilds one brand's total, rules, cross-product discounts and payment terms for one comparison
 * type, adding stackable lines to _moreAffected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Data.Metadata;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        #region SpecialMethods

        // rules with multiple triggers
        // don't have a way to store all of the crossProductLimit rules separate from the regular ones in getOrderRuleOnNetAmt
        // adding another step to perform these lookups to separate them out
        private void getOrderRulesOnCrossProductLimit()
        {
            // clear out the crossProductLimit rules, they were assigned fresh during 
            // this pricing run, if they still exist
            VMOrder.CrossProductLimitRules.Clear();

            // Lines keep their own list of flagged rules, so those lists are emptied too; the
            // final loop of this method is the only place here that refills them.
            foreach (OrderLine.VMOrderLine eachOl in VMOrder.SafeOrderLines)
            {
                eachOl.CrossProductLimits.Clear();
            }

            List<OrderRule> rules = VMOrder.Rules.GetCrossProductLimitRules();

            // Non-discarded, non-bundle-pack lines: the pool searched for comparison products, and
            // on the final run also the monitored pool.
            var allBundlesDistinct = VMOrder.OrderLines.Where(x => !x.OrderLine.DiscardBeforeSave() && !x.IsBundlePack).ToList();

            List<Tuple<OrderRule, List<OrderLine.VMOrderLine>, List<OrderLine.VMOrderLine>>> qualifyingRules = new List<Tuple<OrderRule, List<OrderLine.VMOrderLine>, List<OrderLine.VMOrderLine>>>();


            List<OrderLine.VMOrderLine> monitorProducts;
            // On the final run, discarded lines and bundle packs are left out of the monitored
            // pool; on earlier runs every order line counts.
            if (FinalRun)
            {
                monitorProducts = allBundlesDistinct;
            }
            else
            {
                monitorProducts = VMOrder.OrderLines.ToList();
            }


            List<OrderLine.VMOrderLine> affectedProducts;
            // Lines that can carry a limit: no kit items, no kits unless fixed, no bundle packs,
            // and on the final run no discarded lines.
            if (FinalRun)
            {
                affectedProducts = VMOrder.OrderLines.Where(x => !x.Product.IsKitItem && (!x.Product.IsKit || x.Product.IsFixedKit()) && !x.IsBundlePack && !x.OrderLine.DiscardBeforeSave()).ToList();
            }
            else
            {
                affectedProducts = VMOrder.OrderLines.Where(x => !x.Product.IsKitItem && (!x.Product.IsKit || x.Product.IsFixedKit()) && !x.IsBundlePack).ToList();
            }

            // Rules sharing product, product comparison type, comparison product and comparison
            // type form one group, and at most one rule per group can match.
            foreach (var ruleGroup in rules.GroupBy(x => x.product__v + x.product_comparison_type__v + x.comparison_product__v + x.comparison_type__v))
            {
                List<OrderRule> roweqParRules = ruleGroup.ToList();

                // Sorting puts the preferred rule first, because the loop below keeps the first
                // rule whose range matches and then stops.
                roweqParRules.Sort(OrderRule.CompareByCluster);

                OrderRule matchingRule = null;
                List<OrderLine.VMOrderLine> comparisonItems = null;
                // comparisonItems lives outside this loop and is reset each pass, so after the
                // break it still holds the matching rule's items for the qualifying tuple.
                foreach (OrderRule rule in roweqParRules)
                {
                    // Kit items and non-fixed kits are skipped, matching the filter used for
                    // affectedProducts.
                    if (rule == null || rule.Product.IsKitItem)
                    {
                        continue;
                    }

                    if (rule.Product.IsKit && !rule.Product.IsFixedKit())
                    {
                        continue;
                    }

                    decimal? comparisonValue = null;
                    comparisonItems = null;
                    // product field set when the band criteria we're interested in
                    if (string.IsNullOrEmpty(rule.comparison_product__v))
                    {
                        // does the affected product match the rule product?
                        // need to determine if we're looking for brands, groups, or products (we might get 
                        // wrong results like a product properly, but it's a regular product)
                        // note the requirement for cross_product_limit that a comparison product must
                        // be set so this code will never have to worry about the "brand" use case
                        if (rule.Product.IsBrand)
                        {
                            // With no comparison product, the pool is every monitored line that
                            // does not belong to the rule product, that is, the rest of the order.
                            comparisonItems = monitorProducts.Where(x => x.Product.Brand.id != rule.product__v).ToList();
                        }
                        else if (rule.Product.IsGroup)
                        {
                            comparisonItems = monitorProducts.Where(x => !x.Product.GroupIds.Contains(rule.product__v)).ToList();
                        }
                        else
                        {
                            comparisonItems = monitorProducts.Where(x => x.Product.Product.id != rule.product__v && !x.IsBundlePack).ToList();
                        }

                        // ToList never returns null, so this branch always runs; an empty pool
                        // sums to 0, not null, so a rule with quantity_min__v 0 still matches an
                        // order holding only the rule product.
                        if (comparisonItems != null)
                        {
                            // Quantity sums line quantities, ListValue sums list amounts, and any
                            // other type sums net amounts, counting only lines that
                            // UseAmountForTotal.
                            if (rule.ComparisonType == ComparisonType.Quantity)
                            {
                                comparisonValue = comparisonItems.Where(x => x.UseAmountForTotal()).Sum(x => x.OrderLine.LineQuantity);
                            }
                            else if (rule.ComparisonType == ComparisonType.ListValue)
                            {
                                comparisonValue = comparisonItems.Where(x => x.UseAmountForTotal()).Sum(x => x.OrderLine.list_amount__v);
                            }
                            else
                            {
                                comparisonValue = comparisonItems.Where(x => x.UseAmountForTotal()).Sum(x => x.OrderLine.net_amount__v);
                            }
                        }
                    }
                    else
                    {
                        if (rule.ComparisonProduct.IsBrand)
                        {
                            // With a comparison product, the pool is the non-discarded,
                            // non-bundle-pack lines belonging to it, on every run.
                            comparisonItems = allBundlesDistinct.Where(x => x.Product.Brand.id == rule.comparison_product__v).ToList();
                        }
                        else if (rule.ComparisonProduct.IsGroup)
                        {
                            comparisonItems = allBundlesDistinct.Where(x => x.Product.GroupIds.Contains(rule.comparison_product__v)).ToList();
                        }
                        else
                        {
                            comparisonItems = allBundlesDistinct.Where(x => x.Product.Product.id == rule.comparison_product__v).ToList();
                        }

                        // An empty pool leaves comparisonValue null, so the rule cannot match;
                        // unlike the branch above, these sums do not filter on UseAmountForTotal.
                        if (comparisonItems != null && comparisonItems.Count > 0)
                        {
                            if (rule.ComparisonType == ComparisonType.Quantity)
                            {
                                comparisonValue = comparisonItems.Sum(x => x.OrderLine.LineQuantity);
                            }
                            else if (rule.ComparisonType == ComparisonType.ListValue)
                            {
                                comparisonValue = comparisonItems.Sum(x => x.OrderLine.list_amount__v);
                            }
                            else
                            {
                                comparisonValue = comparisonItems.Sum(x => x.OrderLine.net_amount__v);
                            }
                        }
                    }

                    // we may be looking for an affected product instead of a bundle rule that has a comparison product
                    if (comparisonValue.HasValue &&
                        comparisonValue.Value >= rule.quantity_min__v &&
                        (rule.quantity_max__v == null || comparisonValue.Value <= rule.quantity_max__v))
                    {
                        // Both ends are inclusive and a null max means no upper bound: min 10 and
                        // max 20 match 10 through 20, while min 10 with no max matches any value
                        // from 10 up.
                        matchingRule = rule;
                        break;
                    }
                }

                // If no rule in the group matched, the group contributes nothing.
                if (matchingRule != null)
                {
                    // now see if the affected products match the product_* parameters to see if 
                    // we should add this rule to the applied rules in this run

                    List<OrderLine.VMOrderLine> toRuleProducts;
                    // Affected lines are chosen by belonging to the rule product (brand, group or
                    // product id), the reverse of the test that built the pool when no comparison
                    // product is set.
                    if (matchingRule.Product.IsBrand)
                    {
                        toRuleProducts = affectedProducts.Where(x => x.Product.Brand.id == matchingRule.product__v).ToList();
                    }
                    else if (matchingRule.Product.IsGroup)
                    {
                        toRuleProducts = affectedProducts.Where(x => x.Product.GroupIds.Contains(matchingRule.product__v)).ToList();
                    }
                    else
                    {
                        toRuleProducts = affectedProducts.Where(x => x.Product.Product.id == matchingRule.product__v).ToList();
                    }

                    // With no affected line the product total is effectively zero, so the rule
                    // qualifies only when a positive product minimum is required; Item3 is then
                    // the empty list.
                    if (toRuleProducts == null || toRuleProducts.Count == 0)
                    {
                        if (matchingRule.product_minimum__v > 0)
                        {
                            qualifyingRules.Add(new Tuple<OrderRule, List<OrderLine.VMOrderLine>, List<OrderLine.VMOrderLine>>(matchingRule, comparisonItems, toRuleProducts));
                        }
                    }
                    else
                    {
                        // Quantity compares line quantities, net value compares net amounts and
                        // every other type compares list amounts.
                        decimal? productTotalValue = null;
                        // The fallback differs from the comparison total above: here any type
                        // other than Quantity or NetValue uses list amounts.
                        if (matchingRule.ProductComparisonType == ComparisonType.Quantity)
                        {
                            productTotalValue = toRuleProducts.Sum(x => x.OrderLine.LineQuantity);
                        }
                        else if (matchingRule.ProductComparisonType == ComparisonType.NetValue)
                        {
                            productTotalValue = toRuleProducts.Sum(x => x.OrderLine.net_amount__v);
                        }
                        else
                        {
                            productTotalValue = toRuleProducts.Sum(x => x.OrderLine.list_amount__v);
                        }

                        if (productTotalValue != null)
                        {
                            // A total inside the product limits means the order already satisfies
                            // the rule, so continue moves on to the next group without flagging
                            // it; with min 5 and max 10, a quantity of 7 is skipped and 12 is
                            // flagged.
                            if (productTotalValue >= matchingRule.product_minimum__v &&
                                (matchingRule.product_maximum__v == null || productTotalValue <= matchingRule.product_maximum__v))
                            {
                                continue;
                            }

                            // the product totals are outside the limits, so the rule applies in this run
                            qualifyingRules.Add(new Tuple<OrderRule, List<OrderLine.VMOrderLine>, List<OrderLine.VMOrderLine>>(matchingRule, comparisonItems, toRuleProducts));
                        }
                    }
                }
            }

            // Flagging happens only after every group has been evaluated, and the order gets each
            // qualifying rule once per matching group.
            foreach (Tuple<OrderRule, List<OrderLine.VMOrderLine>, List<OrderLine.VMOrderLine>> qualifyingRule in qualifyingRules)
            {
                if (qualifyingRule != null) // not going to happen
                {
                    // With no affected lines, the rule is attached to the comparison items
                    // instead; when no comparison product is set, these are the other monitored
                    // lines.
                    if (qualifyingRule.Item3 == null || qualifyingRule.Item3.Count == 0)
                    {
                        VMOrder.CrossProductLimitRules.Add(qualifyingRule.Item1);
                        // add it to these items as well, so the suggestion shows up
                        foreach (OrderLine.VMOrderLine eachOl in qualifyingRule.Item2)
                        {
                            eachOl.CrossProductLimits.Add(qualifyingRule.Item1);
                        }
                    }
                    else
                    {
                        VMOrder.CrossProductLimitRules.Add(qualifyingRule.Item1);
                        // Otherwise every line of the rule product carries the rule, since their
                        // combined total was outside the limits.
                        foreach (OrderLine.VMOrderLine eachOl in qualifyingRule.Item3)
                        {
                            eachOl.CrossProductLimits.Add(qualifyingRule.Item1);
                        }
                    }
                }
            }
        }

        // want the rule with the highest cluster value
        // and if multiple have it, we want the one with the highest quantity (that's the natural order of the rules, so a stable sort does that)
        // (if there are still multiple we don't know which one to choose, so one is chosen arbitrarily)
        // sort order is reverse (b->a instead of a->b) since we want the higher cluster
        internal int CompareByCluster(
            Tuple<OrderRule, List<OrderLine.VMOrderLine>, List<OrderLine.VMOrderLine>> rule1,
            Tuple<OrderRule, List<OrderLine.VMOrderLine>, List<OrderLine.VMOrderLine>> rule2)
        {
            // Arguments are reversed so higher values sort first: Cluster 3 against 2 gives
            // 2.CompareTo(3) = -1, placing rule1 ahead. Ties fall to Hierarchy and then
            // quantity_min__v, both descending, and the result is 0 only when all three are equal.
            int val = rule2.Item1.Cluster.CompareTo(rule1.Item1.Cluster);

            if (val == 0)
            {
                val = rule2.Item1.Hierarchy.CompareTo(rule1.Item1.Hierarchy);
            }

            if (val == 0)
            {
                val = rule2.Item1.quantity_min__v.CompareTo(rule1.Item1.quantity_min__v);
            }

            return val;
        }

        private void getOrderRulesOnNetAmt()
        {
            // Cleared first so an order whose rules or lines are gone does not keep a discount
            // from an earlier run.
            VMOrder.NetAmtDiscount = null;
            if (!VMOrder.Rules.HasOrderNetAmtRules || VMOrder.OrderLines.Count == 0)
            {
                return;
            }
            OrderRule rule;

            decimal netAmt = 0;

            // Only lines that UseAmountForDiscount get the group-level calculation and add to the
            // total; other lines are not touched here.
            foreach (OrderLine.VMOrderLine ol in VMOrder.SafeOrderLines)
            {
                if (ol.UseAmountForDiscount())
                {
                    CalculateRuleTotalDiscountUpToGroupLevel(ol, true);    // we've already calculated these up to the product level, only need to calc to group for quality of life on the screen

                    netAmt += ol.OrderLine.net_amount_rule__v;
                }
            }

            // netAmt is read after each line's group-level calculation, so the lookup uses
            // whatever that calculation leaves in net_amount_rule__v.
            rule = VMOrder.Rules.GetOrderNetValueDiscount(netAmt);

            VMOrder.NetAmtDiscount = rule;
            // The suggestion is set only when a rule was found.
            VMOrder.NetAmtDiscount?.SetShowSuggestion(netAmt);
        }

        private void getBrandRulesOnQty(string id)
        {
            // When there is no entry for this brand, or it has no quantity rules, the brand's
            // earlier Quantity and rules are left as they were.
            var orderBrand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == id);
            if (orderBrand == null || !orderBrand.HasAnyQtyRules)
            {
                return;
            }

            // The total is reset and plain quantity rules are dropped before recomputing;
            // cross-product quantity rules stay on the brand here.
            orderBrand.Quantity = 0;
            orderBrand.Rules.RemoveWhere(x => !x.cross_product_rule__v && x.ComparisonType == ComparisonType.Quantity);

            // Every stackable line goes to _moreAffected, whether or not its quantity counts
            // toward the discount.
            foreach (OrderLine.VMOrderLine ol in orderBrand.Lines)
            {
                if (ol.UseAmountForDiscount())
                {
                    orderBrand.Quantity += ol.OrderLine.LineQuantity;
                }

                if (ol.CanStackDiscounts())
                {
                    _moreAffected.Add(ol);
                }
            }

            // Rebate removal runs after Quantity is rebuilt, because it is given the fresh total.
            RemoveCrossProductRebates(id, ComparisonType.Quantity, orderBrand.Quantity);
            RemoveFreePercentCrossProductRebates(id);

            // remove all the payment terms that we're going to recalculate
            orderBrand.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.Quantity);

            // At most one brand quantity discount rule is added per pass.
            OrderRule rule = VMOrder.Rules.GetBrandQuantityDiscount(id, orderBrand.Quantity);

            if (rule != null)
            {
                rule.SetShowSuggestion(orderBrand.Quantity);
                orderBrand.Rules.Add(rule);
            }
            // Cross-product lookups are skipped when every line of the brand is discarded before
            // save, and the percent-free lookup also needs a positive quantity.
            if (orderBrand.Lines.Any(x => !x.OrderLine.DiscardBeforeSave()))
            {
                VMOrder.Rules.GetCrossProductDiscount(id, ComparisonType.Quantity, orderBrand.Quantity);

                // verify we actually have something to add before doing percents off
                if (orderBrand.Quantity > 0)
                {
                    VMOrder.Rules.GetPercentFreeCrossProductDiscount(id, orderBrand.Quantity);
                }
            }

            // Several payment terms can apply, and each is added and gets its suggestion.
            foreach (OrderRule pRule in VMOrder.Rules.GetBrandQuantityPaymentTerm(id, orderBrand.Quantity))
            {
                orderBrand.PaymentTerms.Add(pRule);

                // set the suggestions only here, or else 2 results will be returned
                pRule.SetShowSuggestion(orderBrand.Quantity);
            }
        }

        private void getBrandRulesOnListAmt(string id)
        {
            var orderBrand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == id);
            if (orderBrand == null)
            {
                return;
            }

            // ListAmount is rebuilt before the HasAnyListAmtRules check, so the brand's list total
            // stays current even when the method returns early.
            orderBrand.ListAmount = 0;

            foreach (OrderLine.VMOrderLine ol in orderBrand.Lines)
            {
                if (ol.UseAmountForDiscount())
                {
                    orderBrand.ListAmount += ol.OrderLine.list_amount__v;
                }
            }

            if (!orderBrand.HasAnyListAmtRules)
            {
                return;
            }

            // As in the quantity pass, cross-product list-value rules survive, while every
            // list-value payment term is removed.
            orderBrand.Rules.RemoveWhere(x => !x.cross_product_rule__v && x.ComparisonType == ComparisonType.ListValue);
            orderBrand.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.ListValue);

            // Stackable lines are collected only when list-value rules exist, in a second pass
            // after the total.
            foreach (OrderLine.VMOrderLine ol in orderBrand.Lines)
            {
                if (ol.CanStackDiscounts())
                {
                    _moreAffected.Add(ol);
                }
            }

            // Unlike the quantity pass, there is no free-percent step, and the cross-product
            // lookup below does not require a positive total.
            RemoveCrossProductRebates(id, ComparisonType.ListValue, orderBrand.ListAmount);

            OrderRule rule = VMOrder.Rules.GetBrandListValueDiscount(id, orderBrand.ListAmount);

            if (rule != null)
            {
                orderBrand.Rules.Add(rule);
                rule.SetShowSuggestion(orderBrand.ListAmount);
            }
            if (orderBrand.Lines.Any(x => !x.OrderLine.DiscardBeforeSave()))
            {
                VMOrder.Rules.GetCrossProductDiscount(id, ComparisonType.ListValue, orderBrand.ListAmount);
            }

            foreach (OrderRule pRule in VMOrder.Rules.GetBrandListValuePaymentTerm(id, orderBrand.ListAmount))
            {
                orderBrand.PaymentTerms.Add(pRule);

                // set the suggestions only here, or else 2 results will be returned
                pRule.SetShowSuggestion(orderBrand.ListAmount);
            }
        }

        private void getBrandRulesOnNetAmt(string id)
        {
            var orderBrand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == id);

            if (orderBrand == null || !orderBrand.HasAnyNetAmtRules)
            {
                return;
            }
            decimal netAmt = 0;

            foreach (OrderLine.VMOrderLine ol in orderBrand.Lines)
            {
                // Every line gets its product-level rule totals computed, but only
                // discount-eligible lines add net_amount_rule__v to the brand total.
                CalculateRuleTotalDiscountUpToProductLevel(ol);
                if (ol.UseAmountForDiscount())
                {
                    netAmt += ol.OrderLine.net_amount_rule__v;
                }

                if (ol.CanStackDiscounts())
                {
                    _moreAffected.Add(ol);
                }
            }

            // Unlike the quantity and list passes, this drops all net-value rules, cross-product
            // ones included, and there is no payment-term or cross-product step.
            orderBrand.Rules.RemoveWhere(x => x.ComparisonType == ComparisonType.NetValue);

            // orderBrand.Brand.id equals id because of the lookup at the top of the method.
            OrderRule rule = VMOrder.Rules.GetBrandNetValueDiscount(orderBrand.Brand.id, netAmt);

            if (rule != null)
            {
                orderBrand.Rules.Add(rule);
                rule.SetShowSuggestion(netAmt);
            }
        }


        #endregion
    }
}
