/*
 * Evaluates chained pricing rules for one product, compares inventory-monitoring sub-rules against
 * monitoring lines, and flags order, brand and group quantity or list-value limits that the
 * current lines fall outside. GetChainProductDiscount first calls RemoveChainProductRebates, which
 * detaches earlier chain results that reference the product. It then re-checks each chain rule and
 * sorts it into VMOrder.ApplicableChainRules or VMOrder.ChainRulesForSuggestion. Both paths add
 * order lines to _moreAffected and record handled rules in _previouslyRemovedChainRules; rules in
 * that set are skipped by later removals. The limit methods reset each limit field to null and set
 * it back only when a total falls outside the limit's range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Infrastructure;
using SeltaVo.Infrastructure.Services;
using SeltaVo.Infrastructure.Services.Telemetry;
using SeltaVo.Model;
using SeltaVo.Validation;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.DataLayer;
using MDataModels=Tortenex.CrmDesktop.Common.Interfaces.DataLayer.DataModels;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        /// <summary>
        /// Re-evaluates every chain rule keyed by this product. A rule passes when its head scope
        /// passes CheckChainValidMinMax and its sub-rules pass under its and/or operator. Passing
        /// rules are added to ApplicableChainRules, and failing ones go to ChainRulesForSuggestion.
        /// </summary>
        internal void GetChainProductDiscount(string product) {
            if (VMOrder.Rules.ChainProductRules == null) return;
            // Runs before evaluation so chain results that reference this product are detached and
            // dropped from both sets before they are recomputed.
            RemoveChainProductRebates(product);
            List<OrderRule> chainRules = null;
            if (!VMOrder.Rules.ChainProductRules.TryGetValue(product, out chainRules)) return;
            
            // A set, so a rule listed twice for the product is applied only once.
            HashSet<OrderRule> applicableChains = new HashSet<OrderRule>();
            // Snapshot of the order lines, reused for every head and sub-rule filter below.
            List<VMOrderLine> orderLines = VMOrder.OrderLines.ToList();
            
            foreach (var rule in chainRules) {
                List<VMOrderLine> affectedLines;
                // A brand-scoped rule matches lines by brand id, and each matching line's rule
                // totals are recomputed before the min/max check sees them. Group scope does the
                // same through the brand-level calculation, and product scope matches by product
                // id without recomputing.
                if (rule.Product.IsBrand) { 
                    affectedLines = orderLines.Where(x => x.Product.Brand.id == rule.product__v).ToList();
                    foreach (var line in affectedLines) {
                        CalculateRuleTotalDiscountUpToProductLevel(line);
                    }
                    // A rule whose head scope fails its min/max check is skipped entirely; it is
                    // neither applied nor suggested.
                    if (!CheckChainValidMinMax(rule, affectedLines)) continue;
                }
                else if (rule.Product.IsGroup) {
                    affectedLines = orderLines.Where(x => x.Product.GroupIds.Contains(rule.product__v)).ToList();
                    foreach (var line in affectedLines) {
                        CalculateRuleTotalDiscountUpToBrandLevel(line, true);
                    }
                    if (!CheckChainValidMinMax(rule, affectedLines)) continue;
                }
                else {
                    affectedLines = orderLines.Where(x => x.Product.Product.id == rule.product__v).ToList();
                    if (!CheckChainValidMinMax(rule, affectedLines)) continue;
                }

                // CheckChainValidMinMax runs even when no line matches, but a rule with no
                // matching lines is skipped here either way.
                if (affectedLines.Count == 0) {
                    continue;
                }

                // The head-scope lines are recorded as affected whether or not the sub-rules pass.
                foreach (var line in affectedLines) {
                    _moreAffected.Add(line);
                }
                // Any operator value other than "and__v" is treated as OR by the break test below.
                bool isAnd = rule.chain_rule_operator__v == "and__v";
                bool subResult = false;
                var hasIMProduct = false;
                foreach (var sub in rule.SubRules) {
                    // A sub-rule without a product is measured against order-wide totals, using
                    // only lines for which UseAmountForDiscount is true.
                    if (sub.Product == null) {
                        switch (sub.SubComparisonType) {
                            // For example, counted lines of quantity 4 and 6 give 10, which passes
                            // a sub-rule with minimum 10 and no maximum.
                            case ComparisonType.Quantity:
                                Int64 quantity = 0;
                                foreach (VMOrderLine line in VMOrder.SafeOrderLines) {
                                    if (line.UseAmountForDiscount()) { // Chained Rule Enhancements
                                        quantity += line.OrderLine.LineQuantity;
                                    }
                                }
                                subResult = CheckSubChainRule(sub, quantity);
                                break;
                            case ComparisonType.NetValue:
                                decimal netValue = 0;
                                foreach (VMOrderLine line in VMOrder.SafeOrderLines) {
                                    if (line.UseAmountForDiscount()) { // Chained Rule Enhancements
                                        netValue += line.OrderLine.net_amount__v;
                                    }
                                }
                                subResult = CheckSubChainRule(sub, netValue);
                                break;                            
                            // SKU counts lines with a positive quantity, not units. Lines of
                            // quantity 5, 0 and 2 give 2.
                            case ComparisonType.SKU:
                                subResult = CheckSubChainRule(sub, VMOrder.OrderLines.Count(x => x.OrderLine.LineQuantity > 0 && x.UseAmountForDiscount())); // Chained Rule Enhancements
                                break;
                            case ComparisonType.ListValue:
                                decimal listValue = 0;
                                foreach (VMOrderLine line in VMOrder.SafeOrderLines) {
                                    if (line.UseAmountForDiscount()) { // Chained Rule Enhancements
                                        listValue += line.OrderLine.list_amount__v;
                                    }
                                }
                                subResult = CheckSubChainRule(sub, listValue);
                                break;
                            // An inventory-monitoring sub-rule with no product always fails, but
                            // hasIMProduct keeps the rule out of the suggestion list.
                            case ComparisonType.ImField:
                                subResult = false;
                                hasIMProduct = true;
                                break;
                        }
                        
                    } 
                    else {
                        // A product-scoped sub-rule measures only the lines of its brand, group or
                        // product. Single-product scope counts every matching line, while brand
                        // and group scope count only lines that pass UseAmountForDiscount.
                        List<VMOrderLine> subAffectedLines = null;
                        bool byPassUseAmountCheck = false; // Chained Rule Enhancements
                        if (sub.Product.IsBrand) {
                            subAffectedLines = orderLines.Where(x => x.Product.Brand.id == sub.product__v).ToList();
                        }
                        else if (sub.Product.IsGroup) {
                            subAffectedLines = orderLines.Where(x => x.Product.GroupIds.Contains(sub.product__v)).ToList();
                        }
                        else
                        {
                            subAffectedLines = orderLines.Where(x => x.Product.Product.id == sub.product__v).ToList();
                            byPassUseAmountCheck = true; // Chained Rule Enhancements - The value of any selected product should be considered
                        }
                        
                        // Quantity sums and SKU counts are integers and widen to decimal for
                        // CheckSubChainRule.
                        switch (sub.SubComparisonType) {
                            case ComparisonType.ListValue:
                                subResult = CheckSubChainRule(sub, subAffectedLines.Sum(x => byPassUseAmountCheck || x.UseAmountForDiscount() ? x.OrderLine.list_amount__v : 0)); // Chained Rule Enhancements - Add condition for selected lines 
                                break;
                            case ComparisonType.NetValue:
                                subResult = CheckSubChainRule(sub, subAffectedLines.Sum(x => byPassUseAmountCheck || x.UseAmountForDiscount() ? x.OrderLine.net_amount__v : 0)); // Chained Rule Enhancements - Add condition for selected lines 
                                break;
                            case ComparisonType.Quantity:
                                subResult = CheckSubChainRule(sub, subAffectedLines.Sum(x => byPassUseAmountCheck || x.UseAmountForDiscount() ? x.OrderLine.LineQuantity : 0)); // Chained Rule Enhancements - Add condition for selected lines 
                                break;
                            case ComparisonType.SKU:
                                subResult = CheckSubChainRule(sub, subAffectedLines.Count(x => x.OrderLine.LineQuantity > 0 && (byPassUseAmountCheck || x.UseAmountForDiscount()))); // Chained Rule Enhancements
                                break;
                            case ComparisonType.ImField:
                                // The result is false when no monitoring record or line collection
                                // is loaded for pricing.
                                if (VMOrder.InvMonForPricingRules != null && VMOrder.InvMonForPricingRules.Children.ContainsKey("inventory_monitoring_lines__vr"))
                                {
                                    var imLines = VMOrder.InvMonForPricingRules.Children["inventory_monitoring_lines__vr"]
                                        .Cast<SeltaVo.Model.MInventoryMonitoringLine>();
                                    // When several monitoring lines exist for the product, the one
                                    // with the lowest line_rank__v is compared.
                                    var imLine = imLines.Where(x => x.product__v == sub.product__v).OrderBy(x => x.line_rank__v).FirstOrDefault();
                                    if (imLine != null)
                                    {
                                        subResult = CheckIMSubRule(sub, imLine);
                                    }
                                    else
                                        subResult = false;
                                }
                                else
                                    subResult = false;
                                hasIMProduct = true;
                                break;
                        }
                    }
                    // This XOR stops at the first result that decides the rule. AND breaks on the
                    // first false (true ^ false), and OR breaks on the first true (false ^ true).
                    // For example, under AND with results true, false, true, the loop stops at the
                    // second sub-rule and subResult stays false.
                    if (isAnd ^ subResult) {
                        break;
                    }
                }
                // After the loop, subResult holds the combined outcome. A rule with no sub-rules
                // keeps false and is never applied.
                if (subResult) {
                    applicableChains.Add(rule);
                }
                else if (!hasIMProduct) {
                    VMOrder.ChainRulesForSuggestion.Add(rule);
                }
            }

            // Applied rules also go into _previouslyRemovedChainRules, so later
            // RemoveChainProductRebates calls skip them while they stay in that set.
            foreach (OrderRule rule in applicableChains) {
                VMOrder.ApplicableChainRules.Add(rule);
                _previouslyRemovedChainRules.Add(rule);
            }
        }

        /// <summary>
        /// Inclusive range test with an optional upper bound. With min 5 and max 10, the value 10
        /// passes and 11 fails. With no max, any value of 5 or more passes.
        /// </summary>
        private bool CheckSubChainRule(OrderSubRule sub, decimal value) {
            return sub.min_quantity__v <= value && (!sub.max_quantity__v.HasValue || value <= sub.max_quantity__v);
        }
        
        /// <summary>
        /// Compares one monitoring line's field with the sub-rule's stored text value, choosing how
        /// to compare from the field's metadata type. The result is false when the line or the
        /// field metadata is missing.
        /// </summary>
        public static bool CheckIMSubRule(OrderSubRule sub, SeltaVo.Model.MInventoryMonitoringLine line)
        {
            if (line == null)
                return false;

            Field imLineField = MetadataProvider.GetObjectField(sub.inventory_monitoring_line_field__v, "inventory_monitoring_line__v", true);
            if (imLineField == null) return false;
            var imLineValue = line.GetValue(sub.inventory_monitoring_line_field__v);
            var subValue = sub.inventory_monitoring_field_value__v;

            switch (imLineField.Type)
            {
                case FieldType.Number:
                    // Whole numbers with precision up to 9 digits compare as int, wider ones
                    // compare as long, and fields with decimal places compare as decimal.
                    if (imLineField.Scale == 0)
                    {
                        if (imLineField.Precision <= 9)
                        {
                            // The `as` casts give null when the stored value is boxed as a
                            // different type, so the equality test then compares null with the
                            // parsed sub-rule value.
                            var intLineValue = imLineValue as int?;
                            var subIntValue = ValidationHelpers.GetValueFromObject<int>(subValue, true, true);
                            return intLineValue == subIntValue;
                        }
                        var longLineValue = imLineValue as long?;
                        var subLongValue = ValidationHelpers.GetValueFromObject<long>(subValue, true, true);
                        return longLineValue == subLongValue;
                    }
                    var decimalLineValue = imLineValue as decimal?;
                    var subDecimalValue = ValidationHelpers.GetValueFromObject<decimal>(subValue, true, true);
                    return decimalLineValue == subDecimalValue;
                case FieldType.Boolean:
                    var boolLineValue = imLineValue as bool?;
                    var subBoolValue = ValidationHelpers.GetValueFromObject<bool>(subValue, true, true);
                    return boolLineValue == subBoolValue;
                // A picklist matches when every ';'-separated sub-rule value appears among the
                // line's values. Line "a;b;c" matches sub-rule "a;c" but not "a;d".
                case FieldType.Picklist:
                    var multilineValue = imLineValue as string;
                    // An empty line value matches only an empty or null sub-rule value.
                    if (string.IsNullOrEmpty(multilineValue))
                    {
                        return string.IsNullOrEmpty(subValue);
                    }
                    var lineValuesSplit = multilineValue.Split(";");
                    // A null sub-rule value becomes an empty string, which splits into a single
                    // empty entry.
                    var subValuesSplit = (subValue ?? string.Empty).Split(";");
                    if (lineValuesSplit.Length == 0 || subValuesSplit.Length == 0)
                        return false;
                    bool ret = true;
                    foreach (var s in subValuesSplit)
                    {
                        if (!lineValuesSplit.Contains(s))
                        {
                            ret = false;
                            break;
                        }
                    }
                    return ret;
                // Other field types need an exact, case-sensitive string match, with empty and
                // null treated alike.
                default:
                    var stringLineValue = imLineValue as string;
                    if (string.IsNullOrEmpty(stringLineValue))
                    {
                        return string.IsNullOrEmpty(subValue);
                    }
                    return stringLineValue == subValue;
            }
        }

        /// <summary>
        /// Detaches chain rules that name productId, either as the head product or in any sub-rule,
        /// from the suggestion and applicable sets. Rules already in _previouslyRemovedChainRules
        /// are skipped.
        /// </summary>
        private void RemoveChainProductRebates(string productId)
        {
            var chainRules = VMOrder.ChainRulesForSuggestion
                .Where(x => x.product__v == productId || x.SubRules.Any(y => y.product__v == productId)).ToList();

            var chainRulesApplicable = VMOrder.ApplicableChainRules
                .Where(x => x.product__v == productId || x.SubRules.Any(y => y.product__v == productId)).ToList();

            // Rules recorded in _previouslyRemovedChainRules are taken out of the working list, so
            // they are neither detached nor dropped from the sets here.
            var totalChainRules = chainRules.Union(chainRulesApplicable).ToList();
            foreach (OrderRule rule in _previouslyRemovedChainRules)
            {
                if (totalChainRules.Contains(rule))
                {
                    totalChainRules.Remove(rule);
                }
            }
            // Only rules that were applied need their discount attachments undone. Suggested ones
            // are just dropped from the sets at the end.
            foreach (var rule in VMOrder.ApplicableChainRules.Intersect(totalChainRules))
            {
                rule.Applied = false;
                switch (rule.RuleType)
                {
                    case PricingRuleType.discount_rule__v:
                        // A product discount is removed from the first non-bundle-pack line for
                        // the rule's product, and that line is marked as affected.
                        var line = VMOrder.OrderLines.FirstOrDefault(x => x.OrderLine.product__v == rule.product__v && !x.IsBundlePack);
                        if (line != null)
                        {
                            line.DiscountRules.Remove(rule);
                            _moreAffected.Add(line);
                        }
                        break;

                    case PricingRuleType.brand_level_rule__v:
                        var brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == rule.product__v);
                        if (brand != null)
                        {
                            brand.Rules.Remove(rule);
                            foreach (var brandLine in brand.Lines)
                            {
                                // For brand rules, only brand lines that can stack discounts are
                                // marked as affected.
                                if (brandLine.CanStackDiscounts()) // Chained Rule Enhancements
                                {
                                    _moreAffected.Add(brandLine);
                                }
                            }
                        }
                        break;

                    case PricingRuleType.product_group_level_rule__v:
                        VMOrder.GroupDiscounts.TryGetValue(rule.product__v, out var orderGroup);
                        if (orderGroup != null)
                        {
                            orderGroup.Rules.Remove(rule);
                            foreach (var ogLine in orderGroup.Lines)
                            {
                                _moreAffected.Add(ogLine);
                            }
                        }
                        break;

                    case PricingRuleType.free_goods_rule__v:
                    case PricingRuleType.free_goods_percentage_rule__v:
                        line = VMOrder.OrderLines.FirstOrDefault(x => x.OrderLine.product__v == rule.product__v && !x.IsBundlePack);
                        if (line != null)
                        {
                            line.FreeGoodsRules.Remove(rule);
                            _moreAffected.Add(line);
                        }
                        break;
                }
            }
            // Records the handled rules so repeat calls for another product referenced by the same
            // rule skip them.
            foreach (var rule in totalChainRules)
            {
                _previouslyRemovedChainRules.Add(rule);
            }
            // Removal from both sets happens after detaching, because the loop above reads
            // ApplicableChainRules.
            VMOrder.ChainRulesForSuggestion.ExceptWith(totalChainRules);
            VMOrder.ApplicableChainRules.ExceptWith(totalChainRules);
        }
        /// <summary>
        /// Runs the per-line quantity limit check first and the list-value limit check second.
        /// </summary>
        private void runLimitRulesOnProduct(VMOrderLine line)
        {
            ValidateProdutQuantityLimit(line);
            ValidateProductListValueLimit(line);
        }

        /// <summary>
        /// Sets VMOrder.QtyLimit or ListAmtLimit to the order limit only when the counted total
        /// falls outside it. Otherwise they stay null.
        /// </summary>
        private void runLimitRulesOnOrderQtyAndList()
        {
            // Cleared first so a limit from an earlier run does not remain after the order comes
            // back into range.
            VMOrder.QtyLimit = null;
            VMOrder.ListAmtLimit = null;
            if (VMOrder.Rules.HasOrderQtyRules && VMOrder.OrderLines.Count > 0)
            {
                long qty = 0;
                foreach (VMOrderLine line in VMOrder.SafeOrderLines)
                {
                    if (line.UseAmountForDiscount()) // Chained Rule Enhancements
                    {
                        qty += line.OrderLine.LineQuantity;
                    }
                }
                var ret = VMOrder.Rules.GetOrderQuantityLimit();
                // An out-of-range total keeps the limit. With min 10 and max 50, a quantity of 60
                // or 5 sets QtyLimit, and a null max leaves only the minimum in force.
                if (ret != null && (qty < ret.quantity_min__v || (ret.quantity_max__v is not null && qty > ret.quantity_max__v)))
                {
                    VMOrder.QtyLimit = ret;
                }
            }
            if (VMOrder.Rules.HasOrderListAmtRules && VMOrder.OrderLines.Count > 0)
            {
                decimal listValue = 0;
                foreach (VMOrderLine line in VMOrder.SafeOrderLines)
                {
                    if (line.UseAmountForDiscount()) // Chained Rule Enhancements
                    {
                        listValue += line.OrderLine.list_amount__v;
                    }
                }
                var ret = VMOrder.Rules.GetOrderListValueLimit();
                if (ret != null && (listValue < ret.quantity_min__v || (ret.quantity_max__v is not null && listValue > ret.quantity_max__v)))
                {
                    VMOrder.ListAmtLimit = ret;
                }
            }
        }
        /// <summary>
        /// Sets the brand's QtyLimit or ListAmtLimit from the brand's own Quantity and ListAmount
        /// totals, only when those totals fall outside the limit. Nothing is reset when the brand
        /// has no discount entry.
        /// </summary>
        private void runLimitRulesOnBrandQtyAndList(string id)
        {
            var bl = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == id);
            if (bl == null)
            {
                return;
            }
            bl.QtyLimit = null;
            if (bl.HasAnyQtyRules)
            {
                var ret = VMOrder.Rules.GetBrandQuantityLimit(id);
                // If quantity_max__v is a nullable value and is empty, the lifted `<` comparison
                // is false, so only the minimum is checked.
                if (ret != null && (bl.Quantity < ret.quantity_min__v || ret.quantity_max__v < bl.Quantity))
                {
                    bl.QtyLimit = ret;
                }
            }
            bl.ListAmtLimit = null;
            if (bl.HasAnyListAmtRules)
            {
                var ret = VMOrder.Rules.GetBrandListValueLimit(id);
                if (ret != null && (bl.ListAmount < ret.quantity_min__v || ret.quantity_max__v < bl.ListAmount))
                {
                    bl.ListAmtLimit = ret;
                }
            }
        }

        /// <summary>
        /// Same check as for brands, but the group totals are summed here from the group's lines,
        /// counting only lines that pass UseAmountForDiscount.
        /// </summary>
        private void runLimitRulesOnGroupQtyAndList(string id)
        {
            if (!VMOrder.GroupDiscounts.TryGetValue(id, out var group))
            {
                return;
            }
            if (group == null)
            {
                return;
            }
            group.QtyLimit = null;
            if (group.HasAnyQtyRules)
            {
                var ret = VMOrder.Rules.GetGroupQuantityLimit(id);
                if (ret != null)
                {
                    // For example, counted lines of 3 and 4 units with limits 10 to 20 give 7,
                    // which is below the minimum, so QtyLimit is set.
                    var qty = group.Lines.Sum(line => line.UseAmountForDiscount() ? line.OrderLine.LineQuantity : 0);
                    if (qty < ret.quantity_min__v || ret.quantity_max__v < qty)
                    {
                        group.QtyLimit = ret;
                    }
                }
            }
            group.ListAmtLimit = null;
            if (group.HasAnyListAmtRules)
            {
                var ret = VMOrder.Rules.GetGroupListValueLimit(id);
                if (ret != null)
                {
                    var amt = group.Lines.Sum(line => line.UseAmountForDiscount() ? line.OrderLine.list_amount__v : 0);
                    if (amt < ret.quantity_min__v || ret.quantity_max__v < amt)
                    {
                        group.ListAmtLimit = ret;
                    }
                }
            }
        }
    }
}
