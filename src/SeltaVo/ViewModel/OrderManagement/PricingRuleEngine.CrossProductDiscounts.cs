/*
 * Re-evaluates an order's pricing rules by comparison type. It rebuilds quantity, list-value and
 * net-value discounts and payment terms for product groups and single lines, attaches
 * cross-product rebates and chain rules to the lines, brands or groups they target, and adds the
 * free-goods lines those rebates call for. Each evaluator first strips the rules it owns and
 * detaches rebates in VMOrder.CrossProductRebates whose comparison product is being re-evaluated,
 * then asks VMOrder.Rules for matches at the new total. Lines whose pricing may change are
 * collected in the shared _moreAffected. AddLineFromCrossProductFreeGoodsRule compares against
 * _runCPRFreeGoods saved by its previous call and restores lines held in _removedCrossProducts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SeltaVo.Model;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        #region Get Rules Methods
        /// <summary>
        /// Rebuilds the quantity-based discount and payment terms of the product group keyed by id.
        /// It returns early when the group is not in GroupDiscounts, is null, or has no quantity
        /// rules. Otherwise it re-sums the group quantity, drops the group's own quantity rules and
        /// terms, detaches cross-product rebates compared against this group, and asks
        /// VMOrder.Rules for the rule, cross-product discounts and terms that match the new total.
        /// </summary>
        private void getGroupRulesOnQty(string id) {
            OrderGroup order_group;
            if (!VMOrder.GroupDiscounts.TryGetValue(id, out order_group)) {
                return;
            }
            if (order_group == null || !order_group.HasAnyQtyRules) {
                return;
            }
            // Quantity is rebuilt from zero on every call, so the result depends only on the lines
            // currently in the group.
            order_group.Quantity = 0;
            // Only non-cross-product quantity rules are dropped here; cross-product rules on the
            // group are managed through VMOrder.CrossProductRebates by the methods further down.
            order_group.Rules.RemoveWhere(x => x.cross_product_rule__v == false && x.ComparisonType == ComparisonType.Quantity);
            order_group.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.Quantity);
            // Only lines in group id count, and of those only lines where UseAmountForDiscount is
            // true add to the total; e.g. member lines of 5 and 3 units with the second excluded
            // give Quantity 5. Stackable member lines are queued in _moreAffected whether or not
            // they were counted.
            foreach (VMOrderLine line in order_group.Lines) {
                if (line.InDiscountGroup(id)) {
                    if (line.UseAmountForDiscount()) {
                        order_group.Quantity += line.OrderLine.LineQuantity;
                    }
                    if (line.CanStackDiscounts()) {
                        _moreAffected.Add(line);
                    }
                }
            }
            // Rebates whose comparison product is this group are detached and dropped before
            // re-querying, so one no longer matched at the new quantity is not left attached.
            RemoveCrossProductRebates(id, ComparisonType.Quantity, order_group.Quantity);
            RemoveFreePercentCrossProductRebates(id);
            var rule = VMOrder.Rules.GetGroupQuantityDiscount(id, order_group.Quantity);
            if (rule != null) {
                rule.SetShowSuggestion(order_group.Quantity);
                order_group.Rules.Add(rule);
            }
            // Cross-product discounts are only looked up while at least one member line is not
            // flagged DiscardBeforeSave; the percent-free lookup also needs a positive quantity.
            if (order_group.Lines.Any(x=>!x.OrderLine.DiscardBeforeSave())) {
                VMOrder.Rules.GetCrossProductDiscount(id, ComparisonType.Quantity, order_group.Quantity);
                if (order_group.Quantity > 0) {
                    VMOrder.Rules.GetPercentFreeCrossProductDiscount(id, order_group.Quantity);
                }
            }
            // Quantity terms were removed above, so the terms returned here replace them; each one
            // is given the group quantity through SetShowSuggestion.
            var term_list = VMOrder.Rules.GetGroupQuantityPaymentTerm(id, order_group.Quantity);
            foreach (var term in term_list) {
                order_group.PaymentTerms.Add(term);
                term.SetShowSuggestion(order_group.Quantity);
            }
        }

        /// <summary>
        /// Same rebuild as the quantity variant but driven by the sum of member lines'
        /// list_amount__v. Here the total is summed before the old list-value rules and terms are
        /// removed, and free-percent rebates are neither removed nor looked up.
        /// </summary>
        private void getGroupRulesOnListAmt(string id) {
            OrderGroup order_group;
            if (!VMOrder.GroupDiscounts.TryGetValue(id, out order_group)) {
                return;
            }
            if (order_group == null || !order_group.HasAnyListAmtRules) {
                return;
            }
            order_group.ListAmount = 0;
            foreach (VMOrderLine line in order_group.Lines) {
                if (line.InDiscountGroup(id)) {
                    if (line.UseAmountForDiscount()) {
                        order_group.ListAmount += line.OrderLine.list_amount__v;
                    }
                    if (line.CanStackDiscounts()) {
                        _moreAffected.Add(line);
                    }
                }
            }
            order_group.Rules.RemoveWhere(x => x.cross_product_rule__v == false && x.ComparisonType == ComparisonType.ListValue);
            order_group.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.ListValue);
            RemoveCrossProductRebates(id, ComparisonType.ListValue, order_group.ListAmount);
            var rule = VMOrder.Rules.GetGroupListValueDiscount(id, order_group.ListAmount);
            if (rule != null) {
                order_group.Rules.Add(rule);
                rule.SetShowSuggestion(order_group.ListAmount);
            }
            if(order_group.Lines.Any(x => !x.OrderLine.DiscardBeforeSave())) {
                VMOrder.Rules.GetCrossProductDiscount(id, ComparisonType.ListValue, order_group.ListAmount);
            }
            var term_list = VMOrder.Rules.GetGroupListValuePaymentTerm(id, order_group.ListAmount);
            foreach (var term in term_list) {
                order_group.PaymentTerms.Add(term);
                term.SetShowSuggestion(order_group.ListAmount);
            }
        }

        /// <summary>
        /// Rebuilds the net-value group discount for an OrderGroup passed in directly rather than
        /// looked up by id. Net value has no payment terms and no cross-product lookups here.
        /// </summary>
        private void getGroupRulesOnNetAmt(OrderGroup group) {
            if (group == null || !group.HasAnyNetAmtRules) {
                return;
            }
            decimal amount = 0;
            foreach (VMOrderLine line in group.Lines) {
                if (line.InDiscountGroup(group.Group.id)) {
                    // Runs on each member line before its net_amount_rule__v is read; moving it
                    // below the read would sum the field as it stood before the call.
                    CalculateRuleTotalDiscountUpToBrandLevel(line, true);
                    if (line.UseAmountForDiscount()) {
                        amount += line.OrderLine.net_amount_rule__v;
                    }
                    if (line.CanStackDiscounts()) {
                        _moreAffected.Add(line);
                    }
                }
            }
            // Unlike the quantity and list-value variants, every NetValue rule is removed,
            // cross-product ones included.
            group.Rules.RemoveWhere(x => x.ComparisonType == ComparisonType.NetValue);
            var rule = VMOrder.Rules.GetGroupNetValueDiscount(group.Group.id, amount);
            if (rule != null) {
                group.Rules.Add(rule);
                rule.SetShowSuggestion(amount);
            }
        }

        /// <summary>
        /// Refreshes one line's quantity and list-value discounts, then its payment terms. For a
        /// kit item while the order's kit components are fixed, the discounts are still refreshed
        /// but the existing payment terms are left untouched.
        /// </summary>
        private void getProductRulesOnQtyListAmt(VMOrderLine line) {
            getDiscountsOnQtyListAmt(line);
            if (line.Product.IsKitItem && VMOrder.KitComponentsFixed) {
                return;
            }

            // Terms are cleared and fully re-added; each term found for this line is also copied
            // onto its kit item lines, so they carry the same terms as this line.
            line.PaymentTerms.Clear();
            var qty_term_list = VMOrder.Rules.GetProductQuantityPaymentTerm(line.OrderLine.product__v, line.OrderLine.LineQuantity);
            foreach (var term in qty_term_list) {
                line.PaymentTerms.Add(term);
                term.SetShowSuggestion(line.OrderLine.LineQuantity);
                foreach (var kitItemLine in line.GetKitItemLines()) {
                    kitItemLine.PaymentTerms.Add(term);
                }
            }
            var list_val_term_list = VMOrder.Rules.GetProductListValuePaymentTerm(line.OrderLine.product__v, line.OrderLine.list_amount__v);
            foreach (var term in list_val_term_list) {
                line.PaymentTerms.Add(term);
                term.SetShowSuggestion(line.OrderLine.list_amount__v);
                foreach (var kitItemLine in line.GetKitItemLines()) {
                    kitItemLine.PaymentTerms.Add(term);
                }
            }
        }

        /// <summary>
        /// Rebuilds a line's own quantity and list-value discount rules. Non-cross-product rules
        /// are dropped, and cross-product rebates compared against this product by quantity, list
        /// value or free percentage are detached, before fresh rules are requested at the line's
        /// current quantity and list amount.
        /// </summary>
        private void getDiscountsOnQtyListAmt(VMOrderLine line) {
            line.DiscountRules.RemoveWhere(x => x.cross_product_rule__v == false);
            RemoveCrossProductRebates(line.OrderLine.product__v, ComparisonType.Quantity, line.OrderLine.LineQuantity);
            RemoveCrossProductRebates(line.OrderLine.product__v, ComparisonType.ListValue, line.OrderLine.list_amount__v);
            RemoveFreePercentCrossProductRebates(line.OrderLine.product__v);

            var qty_rule = VMOrder.Rules.GetProductQuantityDiscount(line.OrderLine.product__v, line.OrderLine.LineQuantity);
            if (qty_rule != null) {
                line.DiscountRules.Add(qty_rule);
                qty_rule.SetShowSuggestion(line.OrderLine.LineQuantity);
            }
            // A line flagged DiscardBeforeSave still gets its own rules but never triggers
            // cross-product discount lookups.
            if (!line.OrderLine.DiscardBeforeSave()) {
                VMOrder.Rules.GetCrossProductDiscount(line.OrderLine.product__v, ComparisonType.Quantity, line.OrderLine.LineQuantity);
                VMOrder.Rules.GetPercentFreeCrossProductDiscount(line.OrderLine.product__v, line.OrderLine.LineQuantity);
            }
            var list_rule = VMOrder.Rules.GetProductListValueDiscount(line.OrderLine.product__v, line.OrderLine.list_amount__v);
            if (list_rule != null) {
                list_rule.SetShowSuggestion(line.OrderLine.list_amount__v);
                line.DiscountRules.Add(list_rule);
            }
            if (!line.OrderLine.DiscardBeforeSave()) {
                VMOrder.Rules.GetCrossProductDiscount(line.OrderLine.product__v, ComparisonType.ListValue, line.OrderLine.list_amount__v);
            }
        }

        /// <summary>
        /// Rebuilds the line's own free-goods rules for quantity, list value and free percentage.
        /// Cross-product and chain free-goods rules are kept because
        /// AddLineFromCrossProductFreeGoodsRule attaches those, and it only does so for rules not
        /// yet marked Applied, so wiping them here would leave them off the line.
        /// </summary>
        private void getFreeGoodsOnQtyListAmt(VMOrderLine line) {
            line.FreeGoodsRules.RemoveWhere(x => x.cross_product_rule__v == false && x.chain_rule__v == false);
            var qty_rule = VMOrder.Rules.GetFreeGoodsOnQuantity(line.OrderLine.product__v, line.OrderLine.LineQuantity);
            if (qty_rule != null) {
                line.FreeGoodsRules.Add(qty_rule);
                qty_rule.SetShowSuggestion(line.OrderLine.LineQuantity);
            }
            var list_rule = VMOrder.Rules.GetFreeGoodsOnListValue(line.OrderLine.product__v, line.OrderLine.list_amount__v);
            if (list_rule != null) {
                line.FreeGoodsRules.Add(list_rule);
                list_rule.SetShowSuggestion(line.OrderLine.list_amount__v);
            }
            var percent_rule = VMOrder.Rules.GetFreePercentGoods(line.OrderLine.product__v, line.OrderLine.LineQuantity);
            if (percent_rule != null) {
                line.FreeGoodsRules.Add(percent_rule);
                percent_rule.SetShowSuggestion(line.OrderLine.LineQuantity);
            }
        }

        /// <summary>
        /// Attaches each rebate in VMOrder.CrossProductRebates to its target; rule.product__v names
        /// a product, a brand id or a group key depending on RuleType. Other rule types, free goods
        /// among them, are ignored here. The Contains checks keep repeated calls from adding a rule
        /// twice, and only a newly attached rule marks lines as affected.
        /// </summary>
        private void GetCrossProductDiscounts() {
            foreach (var rule in VMOrder.CrossProductRebates) {
                switch(rule.RuleType) {

                    case PricingRuleType.discount_rule__v:
                            // Only the first matching line of the product is used: the break fires
                            // whether or not the rule was added, so later lines of the same
                            // product never receive it.
                            foreach (var line in VMOrder.SafeOrderLines) {
                                if (line.OrderLine.product__v == rule.product__v) {
                                    if (!line.DiscountRules.Contains(rule)) {
                                        line.DiscountRules.Add(rule);
                                        _moreAffected.Add(line);
                                    }
                                    break;
                                }
                            }
                        break;
                    case PricingRuleType.brand_level_rule__v:
                            // For brand rules product__v holds the brand id matched against
                            // BrandDiscounts; only brand lines that can stack discounts are marked
                            // affected.
                            var order_brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == rule.product__v);
                            if (order_brand != null && !order_brand.Rules.Contains(rule)) {
                                order_brand.Rules.Add(rule);
                                foreach (var order_brand_line in order_brand.Lines) {
                                    if (order_brand_line.CanStackDiscounts()) {
                                        _moreAffected.Add(order_brand_line);
                                    }
                                }
                            }
                        break;
                    // A group key not in GroupDiscounts leaves order_group null and the rule is
                    // skipped.
                    case PricingRuleType.product_group_level_rule__v:
                            OrderGroup order_group;
                            VMOrder.GroupDiscounts.TryGetValue(rule.product__v, out order_group);
                            if (order_group != null && !order_group.Rules.Contains(rule)) {
                                order_group.Rules.Add(rule);
                                foreach (var order_group_line in order_group.Lines) {
                                    if (order_group_line.CanStackDiscounts()) {
                                        _moreAffected.Add(order_group_line);
                                    }
                                }
                            }
                        break;
                }
            }
        }

        /// <summary>
        /// Attaches the discount-type rules in VMOrder.ApplicableChainRules exactly as
        /// GetCrossProductDiscounts does for rebates, with the same first-matching-line behaviour
        /// for product discounts and the same duplicate checks; chain free-goods rules are handled
        /// in AddLineFromCrossProductFreeGoodsRule.
        /// </summary>
        private void ApplyChainDiscountRules() {
            foreach (var rule in VMOrder.ApplicableChainRules) {
                switch (rule.RuleType) {

                    case PricingRuleType.discount_rule__v:
                            foreach (var line in VMOrder.SafeOrderLines) {
                                if (line.OrderLine.product__v == rule.product__v) {
                                    if (!line.DiscountRules.Contains(rule)) {
                                        line.DiscountRules.Add(rule);
                                        _moreAffected.Add(line);
                                    }
                                    break;
                                }
                            }
                        break;
                    case PricingRuleType.brand_level_rule__v:
                            var order_brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == rule.product__v);
                            if (order_brand != null && !order_brand.Rules.Contains(rule)) {
                                order_brand.Rules.Add(rule);
                                foreach (var order_brand_line in order_brand.Lines) {
                                    if (order_brand_line.CanStackDiscounts()) {
                                        _moreAffected.Add(order_brand_line);
                                    }
                                }
                            }
                        break;
                    case PricingRuleType.product_group_level_rule__v:
                            OrderGroup order_group;
                            VMOrder.GroupDiscounts.TryGetValue(rule.product__v, out order_group);
                            if (order_group != null && !order_group.Rules.Contains(rule)) {
                                order_group.Rules.Add(rule);
                                foreach (var order_group_line in order_group.Lines) {
                                    if (order_group_line.CanStackDiscounts()) {
                                        _moreAffected.Add(order_group_line);
                                    }
                                }
                            }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the free quantity a cross-product percentage rule grants: the comparison total
        /// times percentage, rounded down; a rule that is not cross-product yields 0. The total is
        /// the whole order quantity when no comparison product is set, else the brand's or group's
        /// quantity, else the first non-bundle line of the comparison product; a brand, group or
        /// line not present leaves the total at 0.
        /// </summary>
        private int CalculateCPRPercentFreeGoods(OrderRule rule, decimal percentage) {
            var free_goods = 0;
            if (rule.cross_product_rule__v) {
                long total = 0;
                if (rule.ComparisonProduct == null) {
                    total = VMOrder.Order.order_total_quantity__v;
                } else if (rule.ComparisonProduct.IsBrand) {
                    var brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == rule.comparison_product__v);
                    if (brand != null) {
                        total = brand.Quantity;
                    }
                } else if (rule.ComparisonProduct.IsGroup) {
                    OrderGroup order_group;
                    VMOrder.GroupDiscounts.TryGetValue(rule.comparison_product__v, out order_group);
                    if (order_group != null) {
                        total = order_group.Quantity;
                    }
                } else {
                    var line = VMOrder.OrderLines.FirstOrDefault(x => x.OrderLine.product__v == rule.comparison_product__v && x.IsBundlePack == false);
                    if (line != null) {
                        total = line.OrderLine.LineQuantity;
                    }
                }
                // Floor rounds down, e.g. total 25 at percentage 0.1 gives Floor(2.5) = 2, while a
                // total of 9 gives 0, which the caller treats as nothing to add.
                free_goods = (int)Math.Floor(total * percentage);
            }
            return free_goods;
        }

        /// <summary>
        /// Adds to the order the free-goods products that cross-product rebates require, attaches
        /// those rules to the products' lines, then attaches chain free-goods rules. Each rule is
        /// processed only while Applied is false, which RemoveCrossProductRebates resets.
        /// _runCPRFreeGoods holds the per-rule free quantity from the previous call, so lines for a
        /// rule seen then are not added again unless its percentage quantity changed or the product
        /// was removed by a rebate.
        /// </summary>
        private void AddLineFromCrossProductFreeGoodsRule() {
            var runningCPR = new Dictionary<OrderRule, int>();
            var applicableCPR = new List<OrderRule>();
            foreach (var rule in VMOrder.CrossProductRebates) {
                if (rule.RuleType == PricingRuleType.free_goods_rule__v || rule.RuleType == PricingRuleType.free_goods_percentage_rule__v) {
                    if (!rule.Applied) {
                        bool products_exist = false;
                        // products_exist set to true means no lines are added for this rule: a
                        // percentage rule that computes 0 free units, or a rule whose product is
                        // the one in _deletedId, is still marked Applied and attached but adds
                        // nothing.
                        if(rule.RuleType == PricingRuleType.free_goods_percentage_rule__v && CalculateCPRPercentFreeGoods(rule, (decimal)rule.free_goods_percentage__v) == 0) {
                            products_exist = true;
                        }
                        if (_deletedId == rule.product__v) {
                            products_exist = true;
                        }
                        // runningCPR stores the computed free quantity for percentage rules and -1
                        // for fixed free-goods rules; it becomes _runCPRFreeGoods at the end and
                        // is compared on the next call.
                        if (rule.RuleType == PricingRuleType.free_goods_percentage_rule__v) {
                            runningCPR.Add(rule, CalculateCPRPercentFreeGoods(rule, (decimal)rule.free_goods_percentage__v));
                        } else {
                            runningCPR.Add(rule, -1);
                        }
                        rule.Applied = true;
                        applicableCPR.Add(rule);
                        if (!VMOrder.DeleteLinesOnly && !products_exist) {
                            var orderProduct = VMOrder.OrderCatalog.FirstOrDefault(x => x.Product.id == rule.product__v);
                            // Lines are only added when the product has none in the order. A
                            // product previously removed by a rebate is restored from
                            // _removedCrossProducts along with its kit item lines and kit
                            // siblings, each undeleted and flagged changed, and the map entry is
                            // then dropped.
                            if (orderProduct.Lines.Count == 0) {
                                if (_removedCrossProducts.ContainsKey(orderProduct.Product.id)) {
                                    var productsRemovedByCPR = new List<VMOrderLine>();
                                    var removedLine = _removedCrossProducts[orderProduct.Product.id];
                                    productsRemovedByCPR.Add(removedLine);
                                    foreach (var kitLine in removedLine.GetKitItemLines()) {
                                        productsRemovedByCPR.Add(kitLine);
                                    }
                                    foreach (var kitSibling in removedLine.GetKitItemSiblings()) {
                                        productsRemovedByCPR.Add(kitSibling);
                                    }

                                    foreach (var l in productsRemovedByCPR) {
                                        l.AddToOrder();
                                        _addedByFreeGoodsCPR.Add(l);
                                        getFreeGoodsOnQtyListAmt(l);
                                        l.IsDeleted = false;
                                        l.OrderLine.IsChanged_vod = true;
                                    }
                                    _removedCrossProducts.Remove(orderProduct.Product.id);
                                } else {
                                    foreach (var l in orderProduct.GetOrderLines(VMOrder, MProduct.ProductEmpty, true, true)) {
                                        // For a rule seen on the previous call, a fixed free-goods
                                        // rule is skipped, and a percentage rule is skipped when
                                        // its free quantity equals last call's value; a line whose
                                        // product is in _removedCrossProducts is still added. E.g.
                                        // last value 2 and now Floor(30 * 0.1) = 3 adds the line
                                        // again.
                                        if (_runCPRFreeGoods.ContainsKey(rule)) {
                                            if (rule.RuleType != PricingRuleType.free_goods_percentage_rule__v && !_removedCrossProducts.ContainsKey(l.Product.Product.id)) {
                                                continue;
                                            }
                                            if (CalculateCPRPercentFreeGoods(rule, (decimal)rule.free_goods_percentage__v) == _runCPRFreeGoods[rule] && !_removedCrossProducts.ContainsKey(l.Product.Product.id)) {
                                                    continue;
                                            }
                                        }
                                        // Records that at least one added line came with a
                                        // positive quantity; the line's quantity_override__v is
                                        // then reset to 0.
                                        if (l.Quantity != null && l.Quantity > 0) {
                                            _cprFreeGoodAddedQuantity = true;
                                        }
                                        l.AddToOrder();
                                        l.OrderLine.quantity_override__v = 0;
                                        _addedByFreeGoodsCPR.Add(l);
                                        getFreeGoodsOnQtyListAmt(l);
                                        l.OrderLine.IsChanged_vod = true;
                                        // During a smart edit the added product is also recorded
                                        // in SmartEditAddedProducts.
                                        if (VMOrder.SmartEditInProgress) {
                                            VMOrder.SmartEditAddedProducts.Add(l.Product.Product);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Attaching runs after all additions so lines created above receive the rule; it also
            // runs for rules that added no lines or while DeleteLinesOnly is set, reaching lines
            // already in the order.
            foreach (var rule in applicableCPR) {
                var product = VMOrder.OrderCatalog.FirstOrDefault(x => x.Product.id == rule.product__v);
                foreach (var line in product.Lines) {
                    line.FreeGoodsRules.Add(rule);
                    _moreAffected.Add(line);
                }
            }
            // Replaced wholesale, so rules already Applied at the start of this call are not
            // carried into the next comparison.
            _runCPRFreeGoods = runningCPR;
            // Chain free-goods rules are only attached to existing lines of their product and
            // never add lines; with DeleteLinesOnly set they are still marked Applied but not
            // attached.
            foreach (var rule in VMOrder.ApplicableChainRules) {
                if (rule.RuleType == PricingRuleType.free_goods_rule__v || rule.RuleType == PricingRuleType.free_goods_percentage_rule__v) {
                    if (!rule.Applied) {
                        rule.Applied = true;
                        if (!VMOrder.DeleteLinesOnly) {
                            var product = VMOrder.OrderCatalog.FirstOrDefault(x => x.Product.id == rule.product__v);
                            foreach (var line in product.Lines) {
                                line.FreeGoodsRules.Add(rule);
                                _moreAffected.Add(line);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches each non-percentage rebate whose comparison product is productId and whose
        /// comparison type matches from the line, brand or group it targets, clears Applied so
        /// AddLineFromCrossProductFreeGoodsRule can process it again, and drops it from
        /// VMOrder.CrossProductRebates. The callers then query VMOrder.Rules again at the new
        /// total.
        /// </summary>
        private void RemoveCrossProductRebates(string productId, ComparisonType compType, decimal value) {
            var removedCPR = new HashSet<OrderRule>();
            foreach (var rule in VMOrder.CrossProductRebates) {
                if (rule.RuleType == PricingRuleType.free_goods_percentage_rule__v) {
                    continue;
                }
                if(rule.comparison_product__v == productId && rule.ComparisonType == compType) {
                    removedCPR.Add(rule);
                    rule.Applied = false;
                    switch(rule.RuleType) {
                        case PricingRuleType.discount_rule__v:
                            // Only the first non-bundle-pack line of the target product has the
                            // rule removed.
                            var line = VMOrder.OrderLines.FirstOrDefault(x => x.OrderLine.product__v == rule.product__v && !x.IsBundlePack);
                            if (line != null) {
                                line.DiscountRules.Remove(rule);
                                _moreAffected.Add(line);
                            }
                            break;
                        case PricingRuleType.brand_level_rule__v:
                            var order_brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == rule.product__v);
                            if (order_brand != null) {
                                order_brand.Rules.Remove(rule);
                                foreach (var order_brand_line in order_brand.Lines) {
                                    if (order_brand_line.CanStackDiscounts()) {
                                        _moreAffected.Add(order_brand_line);
                                    }
                                }
                            }
                            break;
                        case PricingRuleType.product_group_level_rule__v:
                            OrderGroup order_group;
                            VMOrder.GroupDiscounts.TryGetValue(rule.product__v, out order_group);
                            if (order_group != null) {
                                order_group.Rules.Remove(rule);
                                // Unlike the brand case, every group line is marked affected,
                                // stackable or not.
                                foreach (var order_group_line in order_group.Lines) {
                                    _moreAffected.Add(order_group_line);
                                }
                            }
                            break;
                        case PricingRuleType.free_goods_rule__v:
                        case PricingRuleType.free_goods_percentage_rule__v:
                            var cpr_line = VMOrder.OrderLines.FirstOrDefault(x => x.OrderLine.product__v == rule.product__v && !x.IsBundlePack);
                            if (cpr_line != null) {
                                cpr_line.FreeGoodsRules.Remove(rule);
                                _moreAffected.Add(cpr_line);
                            }
                            break;
                    }
                }
            }

            // Removal waits until after the loop because changing the set while enumerating it
            // throws.
            VMOrder.CrossProductRebates.ExceptWith(removedCPR);
        }

        /// <summary>
        /// Counterpart for free-goods percentage rebates, which RemoveCrossProductRebates skips:
        /// each such rebate compared against productId, of any comparison type, is detached from
        /// the first non-bundle line of its product, un-Applied and dropped from
        /// CrossProductRebates.
        /// </summary>
        private void RemoveFreePercentCrossProductRebates(string productId) {
            var removedCPR = new HashSet<OrderRule>();
            foreach (var rule in VMOrder.CrossProductRebates) {
                if (rule.comparison_product__v == productId && rule.RuleType == PricingRuleType.free_goods_percentage_rule__v) {
                    removedCPR.Add(rule);
                    rule.Applied = false;
                        var cpr_line = VMOrder.OrderLines.FirstOrDefault(x => x.OrderLine.product__v == rule.product__v && !x.IsBundlePack);
                        if (cpr_line != null) {
                            cpr_line.FreeGoodsRules.Remove(rule);
                            _moreAffected.Add(cpr_line);
                        }
                }
            }

            VMOrder.CrossProductRebates.ExceptWith(removedCPR);
        }
        #endregion

        #region Check Min/Max methods
        /// <summary>
        /// Tests whether a chain rule's range holds for the given lines, summing list amount, rule
        /// net amount or quantity according to the rule's comparison type and counting only lines
        /// where UseAmountForTotal is true. The minimum is inclusive, the maximum is inclusive and
        /// open when null, and ComparisonType.None always passes.
        /// </summary>
        private bool CheckChainValidMinMax(OrderRule rule, IEnumerable<VMOrderLine> lines) {
            decimal comp = 0;
            switch (rule.ComparisonType) {
                case ComparisonType.ListValue:
                    comp = lines.Sum(x => x.UseAmountForTotal() ? x.OrderLine.list_amount__v : 0);
                    break;
                case ComparisonType.NetValue:
                    comp = lines.Sum(x => x.UseAmountForTotal() ? x.OrderLine.net_amount_rule__v : 0);
                    break;
                case ComparisonType.Quantity:
                    comp = lines.Sum(x => x.UseAmountForTotal() ? x.OrderLine.LineQuantity : 0);
                    break;
                case ComparisonType.None:
                    return true;
            }

            // E.g. quantities 4 and 7 give 11: min 10 with no max passes, min 10 with max 10
            // fails, and an empty set of lines sums to 0.
            return rule.quantity_min__v <= comp && (rule.quantity_max__v == null || comp <= rule.quantity_max__v);
        }

        #endregion
    }
}
