/*
 * Works out discount and payment values for groups and for the order, then builds each line's rule
 * description and suggestion text. Group values are set per group and then spread to the group's
 * lines. The order discount is combined from up to three order rules and copied to lines that can
 * stack discounts. Each line's final payment fields come from a priority chain over its line,
 * brand, group and order values. The rule net amount helpers build a line's total rule discount
 * level by level, from product through brand and group to order, and record the level at which the
 * net amount was computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        /// <summary>
        /// Recomputes a group's payment rule text, its payment options and its chosen payment. The
        /// current choice is kept unless the rule changed, the options list has just become empty,
        /// or the choice is not among the new options. It then rebuilds the group's payment
        /// description and suggestion.
        /// </summary>
        private void SetGroupPayment(OrderGroup group)
        {
            var newPaymentRule = GetTermStr(group.PaymentTerms);
            // The count is taken before Replace, so an options list that has just emptied can be
            // told apart from one that was already empty.
            var prevPaymentOptions = group.PaymentOptions.Count;
            group.PaymentOptions.Replace(GetPaymentOptions(group.PaymentTerms));
            
            // group.PaymentRule still holds the previous run's rule here and is overwritten only
            // below, so this comparison detects a change since the last call.
            if (group.PaymentRule != newPaymentRule)
            {
                group.Payment = newPaymentRule;
            }
            else if (group.PaymentOptions.Count == 0)
            {
                // If the options were already empty and the rule is unchanged, the current payment
                // is kept as it is.
                if (prevPaymentOptions != 0)
                {
                    group.Payment = newPaymentRule;
                }
            }
            else if (group.PaymentOptions.All(x => x.Name != group.Payment))
            {
                // A payment that matches none of the new option names is reset to the rule text.
                // All would be true on an empty list, but this branch is reached only with a
                // non-empty one.
                group.Payment = newPaymentRule;
            }
            
            
            // This is stored after the comparisons above, so the next call compares against this
            // run's rule.
            group.PaymentRule = newPaymentRule;

            var description = new StringBuilder();
            var suggestion = new StringBuilder();
            // With an empty rule text no texts are collected, so both the group description and
            // the group suggestion end up as empty strings.
            if (group.PaymentRule != string.Empty)
                foreach (var rule in group.PaymentTerms)
                {
                    AppendMsg(description, rule.rule_description__v);
                    // Description text is collected for every term, but suggestion text only for
                    // terms flagged to show it.
                    if (rule.ShowSuggestion)
                        AppendMsg(suggestion, rule.suggestion_text__v);
                }

            group.PaymentDescription = description.ToString();
            group.PaymentSuggestion = suggestion.ToString();
        }

        /// <summary>
        /// For each line, combines the discounts of all groups the line belongs to into one group
        /// discount rule and one group discount amount. Each is capped at 1, rounded to the field's
        /// scale and written only to lines that can stack discounts.
        /// </summary>
        private void setGroupDiscountsOnLine(HashSet<VMOrderLine> linesInGroups)
        {
            foreach (var vmLine in linesInGroups)
            {
                var rule = 0.0M;
                var amount = 0.0M;
                // The field definition does not depend on the line. It supplies the decimal scale
                // used for rounding below, and if it is missing both values are left unrounded.
                var field = _metadataProvider.GetFieldDefn("order_line__v", "group_discount_rule__v", true);

                foreach (var group in vmLine.GetDiscountGroups())
                {
                    // Mode 1 compounds each group's discount on what remains: groups of 0.10 and
                    // 0.20 give 0.10 + 0.90 × 0.20 = 0.28. Any other mode adds them, giving 0.30.
                    if (_levelRebateAddtion == 1)
                    {
                        rule += (1.0M - rule) * group.DiscountRule;
                        amount += (1.0M - amount) * group.Discount;
                    }
                    else
                    {
                        rule += group.DiscountRule;
                        amount += group.Discount;
                    }
                }

                // In additive mode the sum can pass 1, for example 0.60 + 0.50 = 1.10, which is
                // capped to 1 so the discount stays at or below 100 percent.
                if (amount > 1) amount = 1;
                if (rule > 1) rule = 1;

                if (field != null)
                {
                    // With a scale of 2, 0.285 rounds away from zero to 0.29. The same scale is
                    // applied to the amount and to the rule.
                    rule = Math.Round(rule, field.Scale, MidpointRounding.AwayFromZero);
                    amount = Math.Round(amount, field.Scale, MidpointRounding.AwayFromZero);
                }

                // Case of kit with updated quantity - the group information is not being updated on the kit lines. The group discounts are updated directly on kit line but the group discount logic is not being handled
                if (vmLine.CanStackDiscounts())
                {
                    // Lines that cannot stack discounts keep whatever group discount values they
                    // already had.
                    vmLine.OrderLine.group_discount__v = amount;
                    vmLine.OrderLine.group_discount_rule__v = rule;
                }
            }
        }

        /// <summary>
        /// For each line, derives one group payment rule and one group payment from all of the
        /// line's groups. Both are cleared when the groups disagree, and the result is then copied
        /// to the line's kit item lines.
        /// </summary>
        private void setGroupPaymentsOnLine(HashSet<VMOrderLine> linesInGroups)
        {
            foreach (var vmLine in linesInGroups)
            {
                var resultPaymentRule = string.Empty;
                var resultPayment = string.Empty;
                var hasConflictingPayments = false;

                foreach (var group in vmLine.GetDiscountGroups())
                {
                    // The first non-empty value seen is taken, and a later, different non-empty
                    // value sets the conflict flag. Groups with rules "A", "A", "B" take "A" and
                    // then flag a conflict at "B".
                    if (!string.IsNullOrEmpty(group.PaymentRule) && group.PaymentRule != resultPaymentRule)
                        if (resultPaymentRule != string.Empty)
                            hasConflictingPayments = true;
                        else
                            resultPaymentRule = group.PaymentRule;
                    if (!string.IsNullOrEmpty(group.Payment) && group.Payment != resultPayment)
                        if (resultPayment != string.Empty)
                            hasConflictingPayments = true;
                        else
                            resultPayment = group.Payment;
                }

                // A conflict in either the rule or the payment clears both, so in
                // SetFinalPaymentTerm the line falls through to its other levels.
                if (hasConflictingPayments) resultPaymentRule = resultPayment = string.Empty;
                vmLine.OrderLine.payment_group__v = resultPayment;
                vmLine.OrderLine.payment_group_rule__v = resultPaymentRule;
                // Case of kit with updated quantity - the group information is not being updated on the kit lines. The group discounts are updated directly on kit line but the group payment logic is not being handled
                foreach (var kitItem in vmLine.GetKitItemLines())
                {
                    // Kit item lines take the parent line's values, so they match the parent
                    // whatever their own groups are.
                    kitItem.OrderLine.payment_group_rule__v = vmLine.OrderLine.payment_group_rule__v;
                    kitItem.OrderLine.payment_group__v = vmLine.OrderLine.payment_group__v;
                }
            }
        }
        
        /// <summary>
        /// Combines the quantity, list-amount and net-amount order rules into one order discount
        /// and sets the order's maximum override. It updates the applied order discount only when
        /// the discount counts as changed, then pushes the order values to lines that can stack
        /// discounts.
        /// </summary>
        private void SetOrderDiscount()
        {
            var maxDiscount = 0.0M;
            decimal? maxDiscountOverrideMax = null;
            // Collects the rules that apply in this run. The set is compared with the previous
            // run's set and then stored as the new previous set.
            var tempOrderRules = new HashSet<OrderRule>();
            
            var field = _metadataProvider.GetFieldDefn("order__v", "order_discount_rule__v", true);
            if (VMOrder.QtyDiscount != null)
            {
                // The quantity rule starts the total, and the later rules are added or compounded
                // onto it. With no quantity rule, the total starts at 0.
                maxDiscount = VMOrder.QtyDiscount.DiscountOverride;
                if (VMOrder.QtyDiscount.discount_override_max__v != null)
                {
                    if (maxDiscountOverrideMax == null || VMOrder.QtyDiscount.discount_override_max__v > maxDiscountOverrideMax)
                    {
                        maxDiscountOverrideMax = VMOrder.QtyDiscount.DiscountOverrideMax;
                    }
                }
                
                tempOrderRules.Add(VMOrder.QtyDiscount);
            }

            if (VMOrder.ListAmtDiscount != null)
            {
                if (_levelRebateAddtion == 1)
                {
                    // In compounding mode, a total of 0.05 and a list-amount override of 0.10 give
                    // 0.05 + 0.95 × 0.10 = 0.145.
                    maxDiscount += (1.0M - maxDiscount) * VMOrder.ListAmtDiscount.DiscountOverride;
                }
                else
                {
                    maxDiscount += VMOrder.ListAmtDiscount.DiscountOverride;
                }
                
                // A rule's maximum replaces the current one when none is set yet, or when the
                // rule's discount_override_max__v is larger.
                if (VMOrder.ListAmtDiscount.discount_override_max__v != null)
                {
                    if (maxDiscountOverrideMax == null || VMOrder.ListAmtDiscount.discount_override_max__v > maxDiscountOverrideMax)
                    {
                        maxDiscountOverrideMax = VMOrder.ListAmtDiscount.DiscountOverrideMax;
                    }
                }

                tempOrderRules.Add(VMOrder.ListAmtDiscount);
            }

            if (VMOrder.NetAmtDiscount != null)
            {
                if (_levelRebateAddtion == 1)
                {
                    maxDiscount += (1.0M - maxDiscount) * VMOrder.NetAmtDiscount.DiscountOverride;
                }
                else
                {
                    maxDiscount += VMOrder.NetAmtDiscount.DiscountOverride;
                }

                if (VMOrder.NetAmtDiscount.discount_override_max__v != null)
                {
                    if (maxDiscountOverrideMax == null || VMOrder.NetAmtDiscount.discount_override_max__v > maxDiscountOverrideMax)
                    {
                        maxDiscountOverrideMax = VMOrder.NetAmtDiscount.DiscountOverrideMax;
                    }
                }
                
                tempOrderRules.Add(VMOrder.NetAmtDiscount);
            }

            // When no applied rule sets a maximum, the limit defaults to 1.0, that is 100 percent.
            VMOrder.MaxDiscountOverride = maxDiscountOverrideMax ?? 1.0M;
            
            var newOrderDiscount = maxDiscount;

            if (field != null)
            {
                newOrderDiscount = Math.Round(newOrderDiscount, field.Scale, MidpointRounding.AwayFromZero);
            }
            // SymmetricExceptWith keeps only the rules found in exactly one of the two sets. A
            // non-empty result therefore means a rule was added or dropped, even if the combined
            // value is the same.
            var setChainRuleDiscount = new HashSet<OrderRule>(tempOrderRules);
            setChainRuleDiscount.SymmetricExceptWith(VMOrder.OldTotalOrderRules);

            // The discount counts as changed during a smart edit, when the rounded value differs
            // from the stored rule value, or, outside a recalculation, when the set of applied
            // rules changed. Otherwise order_discount__v is left untouched, so a value already on
            // it is kept.
            var orderDiscountChanged = VMOrder.SmartEditInProgress || _order.order_discount_rule__v != newOrderDiscount ||
                                       (!VMOrder.Recalculate && setChainRuleDiscount.Count > 0);

            if (orderDiscountChanged)
            {
                // The applied discount is capped at 1, but the rule value below is stored
                // uncapped. A combined 1.10 in additive mode gives a discount of 1 and a rule
                // value of 1.10.
                if (newOrderDiscount > 1)
                {
                    _order.order_discount__v = 1;
                }
                else
                {
                    _order.order_discount__v = newOrderDiscount;
                }
            }

            _order.order_discount_rule__v = newOrderDiscount;
            // This is kept for the next run's symmetric-difference check above.
            VMOrder.OldTotalOrderRules = tempOrderRules;

            // The best-category label is written only when that option is on, and it is taken from
            // the same set of applied rules.
            if (OrderRule.BEST_ORDER_DISCOUNT)
                _order.best_discount_rule__v = GetBestPriceCategory(tempOrderRules);
            
            // Each line that takes the order values is added to _moreAffected. Lines that cannot
            // stack discounts keep their own order discount fields.
            foreach (var vmLine in VMOrder.SafeOrderLines)
            {
                // Case of kit with updated quantity - the group information is not being updated on the kit lines. The group discounts are updated directly on kit line but the order discount logic is not being handled
                if (vmLine.CanStackDiscounts())
                {
                    vmLine.OrderLine.order_discount_rule__v = VMOrder.Order.order_discount_rule__v;
                    vmLine.OrderLine.order_discount__v = VMOrder.Order.order_discount__v;
                    _moreAffected.Add(vmLine);
                }
            }
        }

        /// <summary>
        /// Applies the same selection as SetGroupPayment to the order. The chosen payment is reset
        /// to the new rule text when the rule changed, when the options list has just become empty,
        /// or when the current payment is not among the options.
        /// </summary>
        private void SetOrderPayment()
        {
            var newPaymentRule = GetTermStr(VMOrder.PaymentTerms);
            var previousNumberOfPaymentOptions = VMOrder.PaymentOptions.Count;
            VMOrder.PaymentOptions.Replace(GetPaymentOptions(VMOrder.PaymentTerms));
            
            // payment_rule__v is overwritten only at the end of the method, so this compares
            // against the previous run's rule.
            if (newPaymentRule != _order.payment_rule__v)
            {
                _order.payment__v = newPaymentRule;
            }
            else if (VMOrder.PaymentOptions.Count == 0)
            {
                if (previousNumberOfPaymentOptions != 0)
                {
                    _order.payment__v = newPaymentRule;
                }   
            }
            else if (VMOrder.PaymentOptions.All(x => x.Name != _order.payment__v))
            {
                _order.payment__v = newPaymentRule;
            }
            
            // The change notification is raised whether or not payment__v was reassigned.
            _order.SObjectRaisePropertyChanged("payment__v");
            _order.payment_rule__v = newPaymentRule;
        }
        
        /// <summary>
        /// Recomputes the order's rule net amount as the sum of the lines' positive rule net
        /// amounts, first bringing lines up to order level where needed.
        /// </summary>
        private void CalculateRuleNetAmounts()
        {
            // The total is reset before the loop because the loop only adds to it.
            _order.order_net_amount_rule__v = 0.0M;

            foreach (var line in VMOrder.SafeOrderLines)
            {
                // A line is recalculated when the current event affected it, or when its rule net
                // amount was last computed below Order level. The call sets the level to Order, so
                // a line left at that level and not affected is skipped next time.
                if (_eventInProcess.Affected.Contains(line) || line.OrderLine.RuleNetAmountLevel != EnumNetAmountLevel.Order) // The order level rule are applied
                    CalculateRuleTotalDiscountUpToOrderLevel(line, true);
                // Only positive rule net amounts of lines that count toward the total are added;
                // zero and negative values are skipped.
                if (line.OrderLine.net_amount_rule__v > 0 && line.UseAmountForTotal())
                    _order.order_net_amount_rule__v += line.OrderLine.net_amount_rule__v;
            }
        }
        
        /// <summary>
        /// Sums the lines' net amounts and profits into the order, recomputing line discounts where
        /// needed. It then replaces the order's net-value payment terms with those that match the
        /// new total.
        /// </summary>
        private void CalculateNetAmounts()
        {
            decimal orderNetAmount = 0;
            // Profit stays null unless at least one counted line has a profit. Lines with a null
            // profit are skipped rather than making the total null.
            decimal? orderProfit = null;

            foreach (var line in VMOrder.SafeOrderLines)
            {
                // A line whose net amount is 0 but whose list amount is not 0 is recalculated even
                // when the current event did not affect it.
                if (_eventInProcess.Affected.Contains(line) ||
                    (line.OrderLine.net_amount__v == 0 && line.OrderLine.list_amount__v != 0))
                {
                    CalculateTotalDiscount(line);
                }

                if (line.UseAmountForTotal())
                {
                    orderNetAmount += line.OrderLine.net_amount__v;
                    if (line.OrderLine.profit__v != null)
                        if (orderProfit != null) orderProfit = orderProfit + line.OrderLine.profit__v.Value;
                        else orderProfit = line.OrderLine.profit__v.Value;
                }
            }
            
            // Net-value terms from earlier runs are removed first, so only terms for the current
            // total remain. Terms of other comparison types stay.
            VMOrder.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.NetValue);
            var termList = VMOrder.Rules.GetOrderNetValuePaymentTerm(orderNetAmount);
            foreach (var term in termList)
            {
                VMOrder.PaymentTerms.Add(term);
                // Each new term is given the order net amount so it can decide whether its
                // suggestion is shown.
                term.SetShowSuggestion(orderNetAmount);
            }

            _order.order_net_amount__v = orderNetAmount;
            _order.order_total_profit__v = orderProfit;
        }

        /// <summary>
        /// Chooses each line's final payment rule and payment from four sources (line, brand, group
        /// and order), taking the first non-empty one in the chosen priority order.
        /// </summary>
        private void SetFinalPaymentTerm()
        {
            foreach (var vmLine in VMOrder.SafeOrderLines)
            {
                // Bottom-up checks the line's own value first, then brand, group and order;
                // otherwise the order comes first and the line's own value last. With an empty
                // line rule, brand rule "B" and order rule "O", bottom-up gives "B" and top-down
                // gives "O".
                if (_paymentBottomUp)
                {
                    vmLine.OrderLine.total_payment_rule__v = vmLine.OrderLine.payment_rule__v;
                    if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment_rule__v))
                    {
                        vmLine.OrderLine.total_payment_rule__v = vmLine.OrderLine.payment_brand_rule__v;
                        if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment_rule__v))
                        {
                            vmLine.OrderLine.total_payment_rule__v = vmLine.OrderLine.payment_group_rule__v;
                            if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment_rule__v))
                            {
                                vmLine.OrderLine.total_payment_rule__v = _order.payment_rule__v;
                            }
                        }
                    }
                    
                    // The payment follows the same chain as the rule but is resolved separately,
                    // so a line can take its rule from one level and its payment from another.
                    vmLine.OrderLine.total_payment__v = vmLine.OrderLine.payment__v;
                    if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment__v))
                    {
                        vmLine.OrderLine.total_payment__v = vmLine.OrderLine.payment_brand__v;
                        if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment__v))
                        {
                            vmLine.OrderLine.total_payment__v = vmLine.OrderLine.payment_group__v;
                            if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment__v))
                            {
                                vmLine.OrderLine.total_payment__v = _order.payment__v;
                            }
                        }
                    }
                }
                else
                {
                    // This is the top-down order. If all four sources are empty, the line ends
                    // with whatever empty or null value its own field holds.
                    vmLine.OrderLine.total_payment_rule__v = _order.payment_rule__v;
                    if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment_rule__v))
                    {
                        vmLine.OrderLine.total_payment_rule__v = vmLine.OrderLine.payment_group_rule__v;
                        if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment_rule__v))
                        {
                            vmLine.OrderLine.total_payment_rule__v = vmLine.OrderLine.payment_brand_rule__v;
                            if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment_rule__v))
                            {
                                vmLine.OrderLine.total_payment_rule__v = vmLine.OrderLine.payment_rule__v;
                            }
                        }
                    }
                    
                    vmLine.OrderLine.total_payment__v = _order.payment__v;
                    if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment__v))
                    {
                        vmLine.OrderLine.total_payment__v = vmLine.OrderLine.payment_group__v;
                        if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment__v))
                        {
                            vmLine.OrderLine.total_payment__v = vmLine.OrderLine.payment_brand__v;
                            if (string.IsNullOrEmpty(vmLine.OrderLine.total_payment__v))
                            {
                                vmLine.OrderLine.total_payment__v = vmLine.OrderLine.payment__v;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each line, rebuilds the description, the suggestion text and the best-price
        /// categories, then validates the line. The order warnings are set once, after every line
        /// has been updated.
        /// </summary>
        private void SetRuleDescriptions(ICollection<VMOrderLine> lines)
        {
            foreach (var vmLine in lines)
            {
                SetRuleDescription(vmLine);
                SetSuggestion(vmLine);

                SetBestRuleCategory(vmLine);

                vmLine.ValidateLineOrderInfo(true);
            }

            VMOrder.SetWarnings();
        }

        /// <summary>
        /// Writes the best-price category for free goods, product discounts and brand discounts,
        /// each only when its option is on.
        /// </summary>
        private void SetBestRuleCategory(VMOrderLine line)
        {
            
            if (OrderRule.BEST_FREE_GOODS)
            {
                line.OrderLine.free_good_best_price_rule__v = GetBestPriceCategory(line.FreeGoodsRules);
            }

            if (OrderRule.BEST_PRODUCT_DISCOUNT)
            {
                line.OrderLine.line_best_price_rule__v = GetBestPriceCategory(line.DiscountRules);
            }

            if (OrderRule.BEST_BRAND_DISCOUNT)
            {
                // The brand discount is matched by brand id. If none matches,
                // brand_best_price_rule__v keeps its earlier value.
                var brandDiscount = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == line.Product.Brand.id);
                if (brandDiscount != null)
                {
                    line.OrderLine.brand_best_price_rule__v = brandDiscount.BestPriceCategory;
                }
            }
        }

        /// <summary>
        /// Returns a category name for a rule set: empty for no rules, "combined__v" when the rules
        /// are not all in one cluster, and otherwise the name of that single cluster.
        /// </summary>
        private string GetBestPriceCategory(HashSet<OrderRule> rules)
        {
            if (rules.Count == 0)
            {
                return string.Empty;
            }

            // Every rule is compared with the first. Because all of them must match, the set's
            // enumeration order does not change the result.
            var cluster = rules.ElementAt(0).Cluster;
            for (var i = 1; i < rules.Count; i++)
            {
                if (cluster != rules.ElementAt(i).Cluster)
                {
                    return "combined__v";
                }
            }

            switch (cluster)
            {
                case OrderRuleCluster.Standard:
                    return "standard__v";
                case OrderRuleCluster.Contract:
                    return "contract__v";
                case OrderRuleCluster.Campaign:
                    return "order_campaign__v";
                // Cluster is a flag value, so a rule can carry both Campaign and Contract, and
                // that combination has its own name. Any other value falls through to an empty
                // string.
                case OrderRuleCluster.Campaign | OrderRuleCluster.Contract:
                    return "campaign_with_contract__v";
            }

            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the line's suggestion list from line, brand, group, order, cross-product, chain
        /// and split-delivery rules, then joins it into the line's suggestion text.
        /// </summary>
        public void SetSuggestion(VMOrderLine line)
        {
            // The list is cleared first because every source below appends to it.
            line.Suggestions.Clear();

            foreach (var rule in line.FreeGoodsRules)
            {
                if (rule.ShowSuggestion && !string.IsNullOrEmpty(rule.suggestion_text__v))
                {
                    line.Suggestions.Add(rule.suggestion_text__v);
                }
            }

            foreach (var rule in line.DiscountRules)
            {
                if (rule.ShowSuggestion && !string.IsNullOrEmpty(rule.suggestion_text__v))
                {
                    line.Suggestions.Add(rule.suggestion_text__v);
                }
            }

            foreach (var rule in line.PaymentTerms)
            {
                if (rule.ShowSuggestion && !string.IsNullOrEmpty(rule.suggestion_text__v))
                {
                    line.Suggestions.Add(rule.suggestion_text__v);
                }
            }

            // Kit lines get no brand suggestions. Kit item lines get the brand payment suggestion
            // but not the brand discount suggestion.
            var brandDiscount = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == line.Product.Brand.id);
            if (brandDiscount != null && !line.Product.IsKit)
            {
                if (!string.IsNullOrEmpty(brandDiscount.PaymentSuggestion))
                {
                    line.Suggestions.Add(brandDiscount.PaymentSuggestion);
                }

                if (!string.IsNullOrEmpty(brandDiscount.Suggestion) && !line.Product.IsKitItem)
                {
                    line.Suggestions.Add(brandDiscount.Suggestion);
                }
            }

            // Groups follow the same kit rule as the brand: payment suggestions go to non-kit
            // lines, and discount suggestions only to lines that are neither kits nor kit items.
            foreach (var group in line.GetDiscountGroups())
            {
                if (!line.Product.IsKit)
                {
                    if (!string.IsNullOrEmpty(group.PaymentSuggestion))
                    {
                        line.Suggestions.Add(group.PaymentSuggestion);
                    }

                    if (!string.IsNullOrEmpty(group.Suggestion) && !line.Product.IsKitItem)
                    {
                        line.Suggestions.Add(group.Suggestion);
                    }
                }
            }

            // Order-level discount suggestions go only to lines that are neither kits nor kit
            // items, while the order payment term suggestions below go to every line.
            if (!line.Product.IsKitItem && !line.Product.IsKit)
            {
                if (VMOrder.QtyDiscount != null && VMOrder.QtyDiscount.ShowSuggestion && !string.IsNullOrEmpty(VMOrder.QtyDiscount.suggestion_text__v))
                {
                    line.Suggestions.Add(VMOrder.QtyDiscount.suggestion_text__v);
                }

                if (VMOrder.ListAmtDiscount != null && VMOrder.ListAmtDiscount.ShowSuggestion && !string.IsNullOrEmpty(VMOrder.ListAmtDiscount.suggestion_text__v))
                {
                    line.Suggestions.Add(VMOrder.ListAmtDiscount.suggestion_text__v);
                }

                if (VMOrder.NetAmtDiscount != null && VMOrder.NetAmtDiscount.ShowSuggestion && !string.IsNullOrEmpty(VMOrder.NetAmtDiscount.suggestion_text__v))
                {
                    line.Suggestions.Add(VMOrder.NetAmtDiscount.suggestion_text__v);
                }
            }

            foreach (var rule in VMOrder.PaymentTerms)
            {
                if (rule.ShowSuggestion && !string.IsNullOrEmpty(rule.suggestion_text__v))
                {
                    line.Suggestions.Add(rule.suggestion_text__v);
                }
            }

            // Cross product discount only applies when all members of sets to product is satisfied
            var priceTypesToConsider = new List<PricingRuleType>
            {
                PricingRuleType.free_goods_rule__v,
                PricingRuleType.free_goods_percentage_rule__v,
                PricingRuleType.discount_rule__v,
                PricingRuleType.brand_level_rule__v,
                PricingRuleType.product_group_level_rule__v
            };

            foreach (var priceType in priceTypesToConsider)
            {
                // A cross-product rule without a comparison product applies to any line that uses
                // its amount for discount. One with a comparison product applies when that value
                // equals the line's product id, its brand id, or a discount group the line is in.
                foreach (var rule in VMOrder.CrossProductRebates.Where(x => x.RuleType == priceType))
                {
                    if (!string.IsNullOrEmpty(rule.suggestion_text__v))
                    {
                        if (string.IsNullOrEmpty(rule.comparison_product__v))
                        {
                            if (line.UseAmountForDiscount())
                            {
                                line.Suggestions.Add(rule.suggestion_text__v);
                            }
                        }
                        else if (rule.comparison_product__v == line.OrderLine.product__v ||
                                 rule.comparison_product__v == line.Product.Brand.id ||
                                 line.InDiscountGroup(rule.comparison_product__v))
                        {
                            line.Suggestions.Add(rule.suggestion_text__v);
                        }
                    }
                }
            }

            foreach (var priceType in priceTypesToConsider)
            {
                foreach (var rule in VMOrder.ChainRulesForSuggestion.Where(x => x.RuleType == priceType))
                {
                    if (!string.IsNullOrEmpty(rule.suggestion_text__v))
                    {
                        // When a specific assortment is selected (not none and not "all others"),
                        // a chain rule is skipped if one of its sub-rules names a product that
                        // every assortment line has and no order line has.
                        if (VMOrder.SelectedAssortment != null && VMOrder.SelectedAssortment != OrderAssortment.AssortmentNone && !VMOrder.SelectedAssortment.Assortment.all_others__v)
                        {
                            var skip = false;
                            foreach (var subRule in rule.SubRules)
                            {
                                if (!string.IsNullOrEmpty(subRule.product__v) &&
                                    VMOrder.SelectedAssortment.Lines.All(x => x.product__v == subRule.product__v) &&
                                    VMOrder.OrderLines.All(x => x.OrderLine.product__v != subRule.product__v))
                                    skip = true;
                            }
                            if (skip)
                            {
                                continue;
                            }
                        }
                        
                        // A chain rule is matched to the line by product id, brand id or discount
                        // group, in the same way as a cross-product rule with a comparison
                        // product.
                        if (rule.product__v == line.OrderLine.product__v ||
                            rule.product__v == line.Product.Brand.id ||
                            line.InDiscountGroup(rule.product__v))
                        {
                            line.Suggestions.Add(rule.suggestion_text__v);
                        }
                    }
                }
            }

            // Delivery discount chain rules go to a separate list that is cleared and rebuilt
            // here. They are not added to Suggestions, so they are not in the joined text.
            line.IMChainRulesDescriptions.Clear();
            foreach (var rule in VMOrder.ApplicableChainRules.Where(x => x.RuleType == PricingRuleType.delivery_discount_rule__v).ToList())
            {
                if (!string.IsNullOrEmpty(rule.suggestion_text__v))
                {
                    line.IMChainRulesDescriptions.Add(rule.suggestion_text__v);
                }
            }

            // The sets remove repeats across split-delivery parts, so a text shared by two parts
            // is added once per kind. Product texts come first, then brand texts, then group
            // texts.
            var productSuggestions = new HashSet<string>();
            var brandSuggestions = new HashSet<string>();
            var groupSuggestions = new HashSet<string>();
            foreach (var splitLinePart in line.SplitDeliveryDiscountDetails)
            {
                productSuggestions.UnionWith(splitLinePart.ProductSuggestions);
                brandSuggestions.UnionWith(splitLinePart.BrandSuggestions);
                groupSuggestions.UnionWith(splitLinePart.GroupSuggestions);
            }

            foreach (var desc in productSuggestions)
            {
                line.Suggestions.Add(desc);
            }

            foreach (var desc in brandSuggestions)
            {
                line.Suggestions.Add(desc);
            }

            foreach (var desc in groupSuggestions)
            {
                line.Suggestions.Add(desc);
            }

            // Entries are joined with "; ", so the suggestions "A" and "B" give "A; B".
            line.OrderLine.suggestion_text__v = string.Join("; ", line.Suggestions);
        }
        
        /// <summary>
        /// Builds the line's rule description from its own rules, its brand and groups, the order
        /// discount rules and the order payment terms, in that order.
        /// </summary>
        private void SetRuleDescription(VMOrderLine line)
        {
            var newDescription = new StringBuilder();
            foreach (var rule in line.FreeGoodsRules)
                AppendMsg(newDescription, rule.rule_description__v);
            foreach (var rule in line.DiscountRules)
                AppendMsg(newDescription, rule.rule_description__v);
            foreach (var rule in line.PaymentTerms)
                AppendMsg(newDescription, rule.rule_description__v);

            var brandDiscount = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == line.Product.Brand.id);
            // The brand's and groups' payment descriptions are always added. Their discount
            // descriptions, and the order discount rule descriptions below, are added only for
            // lines that can stack discounts.
            if (brandDiscount != null)
            {
                AppendMsg(newDescription, brandDiscount.PaymentDescription);
                if (line.CanStackDiscounts())
                {
                    AppendMsg(newDescription, brandDiscount.Description);
                }
            }

            foreach (var group in line.GetDiscountGroups())
            {
                AppendMsg(newDescription, group.PaymentDescription);
                if (line.CanStackDiscounts())
                {
                    AppendMsg(newDescription, group.Description);
                }
            }

            if (line.CanStackDiscounts())
            {
                if (VMOrder.QtyDiscount != null)
                    AppendMsg(newDescription, VMOrder.QtyDiscount.rule_description__v);
                if (VMOrder.ListAmtDiscount != null)
                    AppendMsg(newDescription, VMOrder.ListAmtDiscount.rule_description__v);
                if (VMOrder.NetAmtDiscount != null)
                    AppendMsg(newDescription, VMOrder.NetAmtDiscount.rule_description__v);
            }

            // Order payment term descriptions are added for every line, whether or not it can
            // stack discounts.
            foreach (var rule in VMOrder.PaymentTerms)
                AppendMsg(newDescription, rule.rule_description__v);

            line.OrderLine.rule__v = newDescription.ToString();
        }

        /// <summary>
        /// Sets the line's total rule discount to the product, brand, group and order levels
        /// combined. The nested calls pass false, so the net amount is computed at most once, at
        /// the level requested.
        /// </summary>
        private void CalculateRuleTotalDiscountUpToOrderLevel(VMOrderLine line, bool calNetAmt)
        {
            CalculateRuleTotalDiscountUpToGroupLevel(line, false);
            var total = line.OrderLine.total_discount_rule__v;
            
            // Here _isSimpleRebateAddition selects adding, and otherwise the discounts compound.
            // At 0.10 per level, compounding gives 0.10, 0.19, 0.271 and then 0.3439 at order
            // level, while adding gives 0.40.
            if (_isSimpleRebateAddition)
                total += line.OrderLine.order_discount_rule__v;
            else
                total += (1.0M - total) * line.OrderLine.order_discount_rule__v;
            
            // The total is capped at 1 after each level, so an additive total stays at or below
            // 100 percent.
            if (total > 1) total = 1.0M;
            line.OrderLine.total_discount_rule__v = total;
            if (calNetAmt)
            {
                // The level is recorded before the net amount is computed, and
                // CalculateRuleNetAmounts reads it to decide which lines to recalculate.
                line.OrderLine.RuleNetAmountLevel = EnumNetAmountLevel.Order;
                line.OrderLine.CalculateNetAmountRule(_roundOnTotalPrice, _currencyRoundingScale);
            }
        }

        /// <summary>
        /// Works like the order-level method but stops after adding the group discount rule to the
        /// brand-level total.
        /// </summary>
        private void CalculateRuleTotalDiscountUpToGroupLevel(VMOrderLine line, bool calNetAmt)
        {
            CalculateRuleTotalDiscountUpToBrandLevel(line, false);
            var total = line.OrderLine.total_discount_rule__v;
            var group_discount_rule = line.OrderLine.group_discount_rule__v;
            if (_isSimpleRebateAddition)
                total += group_discount_rule;
            else
                total += (1.0M - total) * group_discount_rule;
            if (total > 1) total = 1.0M;
            line.OrderLine.total_discount_rule__v = total;
            if (calNetAmt)
            {
                line.OrderLine.RuleNetAmountLevel = EnumNetAmountLevel.Group;
                line.OrderLine.CalculateNetAmountRule(_roundOnTotalPrice, _currencyRoundingScale);
            }
        }

        /// <summary>
        /// Starts from the line discount rule and adds the brand discount rule. This is the base on
        /// which the group and order levels build.
        /// </summary>
        private void CalculateRuleTotalDiscountUpToBrandLevel(VMOrderLine line, bool calNetAmt)
        {
            var total = line.OrderLine.line_discount_rule__v;
            var brand_discount_rule = line.OrderLine.brand_discount_rule__v;
            if (_isSimpleRebateAddition)
                total += brand_discount_rule;
            else
                total += (1.0M - total) * brand_discount_rule;
            if (total > 1) total = 1.0M;
            line.OrderLine.total_discount_rule__v = total;
            if (calNetAmt)
            {
                line.OrderLine.RuleNetAmountLevel = EnumNetAmountLevel.Brand;
                line.OrderLine.CalculateNetAmountRule(_roundOnTotalPrice, _currencyRoundingScale);
            }
        }

        /// <summary>
        /// Uses only the line discount rule, with no combining, and always computes the net amount
        /// at product level.
        /// </summary>
        private void CalculateRuleTotalDiscountUpToProductLevel(VMOrderLine line)
        {
            line.OrderLine.total_discount_rule__v = line.OrderLine.line_discount_rule__v;
            line.OrderLine.RuleNetAmountLevel = EnumNetAmountLevel.Product;
            line.OrderLine.CalculateNetAmountRule(_roundOnTotalPrice, _currencyRoundingScale);
        }
    }
}
