/*
 * Runs a staged pricing pass over an order and writes the results back onto order lines, brand
 * aggregates and group aggregates. CalculateOrder first has every line, brand and group save its
 * rule ids. It then walks the EnumOMEngineState values in ascending numeric order and runs only
 * the stages at or after the event's FromState. Earlier stages collect rules, later ones apply
 * them as discounts, free goods and payment terms, then net amounts and descriptions. The setters
 * share one pattern: keep the rule-derived value in a separate rule field and overwrite the
 * user-facing value only when the rule value changes, a smart edit runs, or an override reset
 * applies. Lines added to _moreAffected during a stage join _eventInProcess.Affected before the
 * next stage runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        #region Public Methods

        /// <summary>
        /// Runs one pricing pass for an event. Stages read what earlier stages wrote, so the order
        /// of the enum values is what fixes the order of work.
        /// </summary>
        private void CalculateOrder(DescrOrderEvent evt)
        {
            // SaveRuleIds is called on every line, brand and group before any stage runs. Whatever
            // it captures therefore reflects the state left by the previous pass, not this one.
            foreach(SeltaVo.ViewModel.OrderManagement.OrderLine.VMOrderLine line in VMOrder.SafeOrderLines)
            {
                line.SaveRuleIds();
            }

            foreach (OrderBrand brand in VMOrder.BrandDiscounts)
            {
                brand.SaveRuleIds();
            }

            foreach (OrderGroup group in VMOrder.GroupDiscounts.Values)
            {
                group.SaveRuleIds();
            }

            // Enum.GetValues returns the values sorted by their numeric value, and the comparison
            // below also uses that value. An event with a later FromState skips every stage with a
            // smaller value and reuses what earlier passes left on the lines.
            foreach (EnumOMEngineState step in Enum.GetValues(typeof(EnumOMEngineState)))
            {
                if (evt.FromState <= step)
                {
                    switch (step)
                    {
                        case EnumOMEngineState.SetListPrice:
                            // Only lines touched by the event are priced. Lines that reach
                            // _moreAffected during a stage are only seen from the next stage on.
                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                line.SetProductListPrice();
                            }
                            break;

                        case EnumOMEngineState.SetListAmount:
                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                line.CalculateListAmount();
                            }
                            break;

                        case EnumOMEngineState.GetFreeGoodsRules:
                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                getFreeGoodsOnQtyListAmt(line);
                            }
                            break;

                        // Rule lookup for all levels is done in one stage: per affected line, then
                        // order-wide, then per brand and per group id. It runs before any limit or
                        // apply stage, so those see the full rule set.
                        case EnumOMEngineState.GetRulesOnQtyAndListValue:
                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                getProductRulesOnQtyListAmt(line);
                            }

                            getOrderRulesOnQty();
                            getOrderRulesOnListAmt();

                            foreach (string brandId in _eventInProcess.Brands)
                            {
                                getBrandRulesOnQty(brandId);
                                getBrandRulesOnListAmt(brandId);
                            }

                            foreach (string groupId in _eventInProcess.Groups)
                            {
                                getGroupRulesOnQty(groupId);
                                getGroupRulesOnListAmt(groupId);
                            }

                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                // GetChainProductDiscount is keyed by the id of the level being
                                // handled. It takes a product id here, a brand id and a group id
                                // in the net-value stages, and an empty string at order level.
                                // Each round of calls is followed by one ApplyChainDiscountRules.
                                GetChainProductDiscount(line.OrderLine.product__v);
                            }

                            ApplyChainDiscountRules();
                            break;
                        case EnumOMEngineState.AddCrossProductRebates:
                            AddLineFromCrossProductFreeGoodsRule();
                            GetCrossProductDiscounts();
                            break;

                        case EnumOMEngineState.RunLimitRules:
                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                // Lines for which DiscardBeforeSave returns true get no
                                // product-level limit rules. Order, brand and group limits still
                                // run for them.
                                if (!line.OrderLine.DiscardBeforeSave())
                                {
                                    runLimitRulesOnProduct(line);
                                }
                            }
                            runLimitRulesOnOrderQtyAndList();
                            getOrderRulesOnCrossProductLimit();

                            foreach (string brandId in _eventInProcess.Brands)
                            {
                                runLimitRulesOnBrandQtyAndList(brandId);
                            }

                            foreach (string groupId in _eventInProcess.Groups)
                            {
                                runLimitRulesOnGroupQtyAndList(groupId);
                            }
                            break;

                        // Free goods are set on each affected line before CalcTotalFreeGoods, so
                        // the order total sums the updated values.
                        case EnumOMEngineState.SetFreeGoods:
                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                SetFreeGoods(line);
                            }

                            CalcTotalFreeGoods();
                            break;

                        // Product discounts follow free goods because UpdateLineDiscount reads
                        // HasFreeGoods and IsDiscountFromFreeGoods, which SetFreeGoods has just
                        // written.
                        case EnumOMEngineState.SetProductDiscount:
                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                SetProductDiscount(line);
                            }
                            break;

                        case EnumOMEngineState.GetBrandRulesOnNetValue:
                            foreach (string brandId in _eventInProcess.Brands)
                            {
                                getBrandRulesOnNetAmt(brandId);
                                // Brand net-value rules are looked up here, after product
                                // discounts have been set in the stage before.
                                GetChainProductDiscount(brandId);
                            }

                            ApplyChainDiscountRules();
                            break;

                        case EnumOMEngineState.SetBrandDiscount:
                            foreach (string brandId in _eventInProcess.Brands)
                            {
                                SetBrandDiscount(brandId);
                            }
                            break;

                        case EnumOMEngineState.GetGroupRulesOnNetValue:

                            // Group ids that have no entry in GroupDiscounts are skipped without
                            // error. The same filter is repeated in each later group stage.
                            List<OrderGroup> groupsToSetDiscNoError = new List<OrderGroup>();

                            foreach (string groupId in _eventInProcess.Groups)
                            {
                                OrderGroup group;
                                if (VMOrder.GroupDiscounts.TryGetValue(groupId, out group))
                                {
                                    groupsToSetDiscNoError.Add(group);
                                }
                            }

                            foreach (OrderGroup group in groupsToSetDiscNoError)
                            {
                                getGroupRulesOnNetAmt(group);
                                GetChainProductDiscount(group.Group.id);
                            }
                            ApplyChainDiscountRules();
                            break;

                        case EnumOMEngineState.SetGroupDiscount:

                            // A HashSet is used so that a line belonging to several groups is
                            // handed to setGroupDiscountsOnLine only once, after every group
                            // discount has been set.
                            HashSet<VMOrderLine> lineDiscountsToSet = new HashSet<VMOrderLine>();
                            List<OrderGroup> groupsToSetDisc = new List<OrderGroup>();
                            foreach (string groupId in _eventInProcess.Groups)
                            {
                                OrderGroup group;
                                if (VMOrder.GroupDiscounts.TryGetValue(groupId, out group))
                                {
                                    groupsToSetDisc.Add(group);
                                }
                            }

                            foreach (OrderGroup group in groupsToSetDisc)
                            {
                                SetGroupDiscount(group);

                                lineDiscountsToSet.UnionWith(group.Lines);
                            }

                            setGroupDiscountsOnLine(lineDiscountsToSet);

                            break;
                        // Order-level rules on net value run after brand and group discounts have
                        // been applied, and use the empty-string key for chain discounts.
                        case EnumOMEngineState.GetOrderRulesOnNetValue:

                            getOrderRulesOnNetAmt();
                            GetChainProductDiscount(string.Empty);
                            ApplyChainDiscountRules();
                            break;

                        case EnumOMEngineState.SetOrderDiscounts:

                            SetOrderDiscount();
                            break;

                        case EnumOMEngineState.CalculateNetAmountsByRule:
                            CalculateRuleNetAmounts();
                            break;

                        // For each brand, the net amount is the sum of CalculateLineNetAmount over
                        // its lines using that line's brand discount. Old NetValue payment terms
                        // are removed and replaced by the rules matching the new amount, so a
                        // brand whose amount drops below a threshold loses that term.
                        case EnumOMEngineState.DetermineNatValuePaymentTerms:

                            foreach (string brandId in _eventInProcess.Brands)
                            {
                                OrderBrand brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == brandId);
                                if (brand is null)
                                {
                                    continue;
                                }

                                decimal brandNetAmount = 0;
                                foreach (VMOrderLine line in brand.Lines)
                                {
                                    decimal lineNetDisc = CalculateBrandDiscount(line);
                                    brandNetAmount += CalculateLineNetAmount(line, lineNetDisc);
                                }

                                brand.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.NetValue);
                                foreach (OrderRule rule in VMOrder.Rules.GetBrandNetValuePaymentTerm(brand.Brand.id, brandNetAmount))
                                {
                                    brand.PaymentTerms.Add(rule);
                                    rule.SetShowSuggestion(brandNetAmount);
                                }
                            }

                            // Groups get the same net-value payment-term treatment as brands,
                            // using each line's group discount instead of its brand discount.
                            List<OrderGroup> groupsToDetNatValuePaymentTerms = new List<OrderGroup>();
                            foreach (string groupId in _eventInProcess.Groups)
                            {
                                OrderGroup group;
                                if (VMOrder.GroupDiscounts.TryGetValue(groupId, out group))
                                {
                                    groupsToDetNatValuePaymentTerms.Add(group);
                                }
                            }

                            foreach (OrderGroup group in groupsToDetNatValuePaymentTerms)
                            {
                                decimal groupNetAmount = 0;

                                foreach (VMOrderLine line in group.Lines)
                                {
                                    decimal lineNetDisc = CalculateGroupDiscount(line);
                                    groupNetAmount += CalculateLineNetAmount(line, lineNetDisc);
                                }

                                group.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.NetValue);
                                foreach (OrderRule rule in VMOrder.Rules.GetGroupNetValuePaymentTerm(group.Group.id, groupNetAmount))
                                {
                                    group.PaymentTerms.Add(rule);
                                    rule.SetShowSuggestion(groupNetAmount);
                                }
                            }

                            break;

                        // Payment terms are applied product first, then brand, then group. Group
                        // payments are pushed onto the union of group lines in one call at the
                        // end.
                        case EnumOMEngineState.SetPaymentTerms:

                            foreach (VMOrderLine line in _eventInProcess.Affected)
                            {
                                SetProductPayment(line);
                            }

                            foreach (string brandId in _eventInProcess.Brands)
                            {
                                SetBrandPayment(brandId);
                            }

                            {
                                // The inner braces only scope the local collections. Each line of
                                // any group is passed to setGroupPaymentsOnLine once.
                                HashSet<VMOrderLine> lines = new HashSet<VMOrderLine>();
                                {
                                    List<OrderGroup> groupsToSetPayment = new List<OrderGroup>();
                                    foreach (string groupId in _eventInProcess.Groups)
                                    {
                                        OrderGroup group;
                                        if (VMOrder.GroupDiscounts.TryGetValue(groupId, out group))
                                        {
                                            groupsToSetPayment.Add(group);
                                        }
                                    }

                                    foreach (OrderGroup group in groupsToSetPayment)
                                    {
                                        SetGroupPayment(group);
                                        lines.UnionWith(group.Lines);
                                    }

                                    setGroupPaymentsOnLine(lines);
                                }
                            }
                            break;

                        case EnumOMEngineState.CalculateNetAmounts:

                            // Net amounts are computed before the order total discount and the
                            // order payment, which run after them.
                            CalculateNetAmounts();
                            _order.CalculateOrderTotalDiscount();
                            SetOrderPayment();
                            break;

                        case EnumOMEngineState.ValidateNetValueLimit:

                            ValidationNetValueLimits();
                            break;

                        case EnumOMEngineState.CalculatePaymentTerm:

                            SetFinalPaymentTerm();
                            break;

                        case EnumOMEngineState.SetDescription:

                            // Exactly one delivery branch runs. New split mode with delivery dates
                            // takes precedence. Otherwise the dates are checked when the order is
                            // a delivery order or has a delivery date. Otherwise any time-window
                            // warnings are cleared.
                            if (MOrder.NewSplitModeEnabled() && VMOrder.DeliveryDates.Count > 0)
                            {
                                CalculateDeliveryOrder();
                            }
                            else if (_order.delivery_order__v || _order.delivery_date__v != null)
                            {
                                CheckDeliveryDates();
                            }
                            else
                            {
                                ClearDeliveryTimeWindowWarnings();
                            }

                            // Rule descriptions are built last, over the affected set that by now
                            // includes lines merged in from _moreAffected.
                            SetRuleDescriptions(_eventInProcess.Affected);
                            break;

                        case EnumOMEngineState.Done:
                            break;

                        default:
                            break;
                    }

                    // Merging happens after every executed stage, Done included, so lines added by
                    // one stage are processed by all later ones. The list is cleared so no line is
                    // added twice.
                    foreach (VMOrderLine line in _moreAffected)
                    {
                        _eventInProcess.AddAffected(line);
                    }

                    _moreAffected.Clear();
                }
            }

            // Reset once the whole pass has run, so the value is only seen by stages of this pass.
            _deletedId = string.Empty;

            // The flag is cleared before OnCalculateOrder is called. A second pass then only runs
            // again if that pass sets the flag anew.
            if (_cprFreeGoodAddedQuantity)
            {
                _cprFreeGoodAddedQuantity = false;
                OnCalculateOrder();
            }
        }

        /// <summary>
        /// Sums free_goods__v over every order line for which UseAmountForTotal is true, not just
        /// the affected ones. This is the applied value, which may be user-entered, not the rule
        /// value.
        /// </summary>
        public void CalcTotalFreeGoods()
        {
            _order.order_free_goods__v = VMOrder.OrderLines.Where(x => x.UseAmountForTotal()).Sum(x => x.OrderLine.free_goods__v);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Combines a line's free-goods rules into one quantity. The result is stored in
        /// free_goods_rule__v, and free_goods__v is overwritten only under the conditions further
        /// down.
        /// </summary>
        private void SetFreeGoods(VMOrderLine line)
        {
            int freeGoods = 0;
            line.MaxFreeGoods = null;
            bool foundFreeGoodsRule = false;


            // A kit keeps no free goods of its own. Each kit item is priced recursively, and the
            // kit's values and rule list are zeroed.
            if (line is VMKitOrderLine)
            {
                foreach (VMKitItemOrderLine kitLine in line.GetKitItemLines())
                {
                    SetFreeGoods(kitLine);
                }

                line.OrderLine.free_goods_rule__v = line.OrderLine.free_goods__v = 0;
                line.FreeGoodsRules.Clear();
                return;
            }

            int? percentMaxFreeGoods = null;
            foreach (OrderRule rule in line.FreeGoodsRules)
            {
                // MaxFreeGoods becomes the largest free_goods_max__v among the line's rules,
                // starting from null.
                if (rule.free_goods_max__v != null && (line.MaxFreeGoods == null || line.MaxFreeGoods < rule.free_goods_max__v))
                {
                    line.MaxFreeGoods = rule.free_goods_max__v;
                }

                foundFreeGoodsRule = true;
                if (rule.RuleType == PricingRuleType.free_goods_rule__v)
                {
                    // Fixed rules add their free_goods__v. Percentage rules add floor(quantity ×
                    // percentage), with cross-product rules handled by
                    // CalculateCPRPercentFreeGoods.
                    freeGoods += (int)rule.free_goods__v;
                }
                else if (rule.RuleType == PricingRuleType.free_goods_percentage_rule__v)
                {
                    if (rule.free_goods_percentage_max__v is not null)
                    {
                        int tempPercentMaxFreeGoods = 0;
                        if (rule.cross_product_rule__v)
                        {
                            tempPercentMaxFreeGoods = CalculateCPRPercentFreeGoods(rule, rule.free_goods_percentage_max__v.Value);
                        }
                        else
                        {
                            // Example: a quantity of 25 with a maximum percentage of 0.08 gives
                            // floor(2.00) = 2. The largest such value over all percentage rules is
                            // kept.
                            tempPercentMaxFreeGoods = (int)Math.Floor(line.OrderLine.LineQuantity * (decimal)rule.free_goods_percentage_max__v);
                        }

                        if (percentMaxFreeGoods == null || percentMaxFreeGoods < tempPercentMaxFreeGoods)
                        {
                            percentMaxFreeGoods = tempPercentMaxFreeGoods;
                        }
                    }

                    int percentFreeGoods = 0;
                    if (rule.cross_product_rule__v)
                    {
                        percentFreeGoods = CalculateCPRPercentFreeGoods(rule, rule.free_goods_percentage__v.Value);
                    }
                    else
                    {
                        percentFreeGoods = (int)Math.Floor(line.OrderLine.LineQuantity * (decimal)rule.free_goods_percentage__v);
                    }
                    freeGoods += percentFreeGoods;
                }
            }

            // The percentage cap only ever lowers MaxFreeGoods. Example: a fixed rule with a
            // maximum of 5 and a percentage cap of 2 gives MaxFreeGoods = 2.
            if (percentMaxFreeGoods != null && (line.MaxFreeGoods == null || line.MaxFreeGoods > percentMaxFreeGoods))
            {
                line.MaxFreeGoods = percentMaxFreeGoods;
            }

            // The cap is enforced only when at least one percentage rule exists, and then it
            // limits the whole sum. Example: 3 fixed plus floor(25 × 0.1) = 2 gives 5, which is
            // cut to 2.
            if (line.FreeGoodsRules.Any(r => r.RuleType == PricingRuleType.free_goods_percentage_rule__v) &&
                line.MaxFreeGoods != null && freeGoods > line.MaxFreeGoods)
            {
                freeGoods = line.MaxFreeGoods.Value;
            }

            if (!foundFreeGoodsRule)
            {
                freeGoods = 0;
            }

            // A user-edited free_goods__v survives unless a smart edit is running, the rule result
            // changed since the last pass, or (outside a recalculation) ResetOverrideFreeGoods
            // returns true. free_goods_rule__v is always updated so the next comparison sees the
            // new rule value.
            if (VMOrder.SmartEditInProgress || line.OrderLine.free_goods_rule__v != freeGoods
                || (!VMOrder.Recalculate && line.ResetOverrideFreeGoods()))
            {
                line.OrderLine.free_goods__v = freeGoods;
                line.OrderLine.IsDiscountFromFreeGoods = true;
            }
            line.OrderLine.free_goods_rule__v = freeGoods;

            // With rebate mixing disabled, a line with free goods gets no discount, and its net
            // price falls back to the rule list price.
            if (_isDisableRebateMixing && line.OrderLine.free_goods__v > 0)
            {
                line.OrderLine.line_discount__v = 0;
                line.OrderLine.IsDiscountFromFreeGoods = true;
                line.OrderLine.net_price__v = line.OrderLine.list_price_rule__v;
                line.OrderLine.discount_calculation_path__v = null;
            }
        }

        /// <summary>
        /// Combines a line's discount rules into a rule discount and a net price. It also sets the
        /// min-net-price or max-discount override limits taken from the rules.
        /// </summary>
        private void UpdateLineDiscount(VMOrderLine line)
        {
            // Every call starts from the defaults: no min net price, and a max discount override
            // of 1, meaning no cap.
            int itemMultiplier = 1;
            line.OrderLine.RuleNetAmountLevel = 0;
            line.MinNetPriceOverride = null;
            line.MaxDiscountOverride = itemMultiplier;

            // Kits carry no discount of their own. Each kit item is discounted recursively, and
            // the kit's discount fields and rule list are cleared.
            if (line is VMKitOrderLine)
            {
                foreach (VMKitItemOrderLine kitLine in line.GetKitItemLines())
                {
                    UpdateLineDiscount(kitLine);
                }

                line.OrderLine.line_discount_rule__v = line.OrderLine.line_discount__v = 0;
                line.DiscountRules.Clear();
                return;
            }

            decimal discount = 0;
            OrderRule minNetPriceRule = null;
            Field lineRuleDiscField = _metadataProvider.GetFieldDefn("order_line__v", "line_discount_rule__v", true);
            foreach (OrderRule rule in line.DiscountRules)
            {
                if (_levelRebateAddtion == 1)
                {
                    // When _levelRebateAddtion is 1, discounts compound on the remaining price.
                    // Example: 0.10 then 0.20 gives 0.10 + 0.90 × 0.20 = 0.28. Otherwise they add,
                    // giving 0.30. In both modes the total is capped at 1 further down.
                    discount += (decimal.One - discount) * rule.DiscountOverride;
                }
                else
                {
                    discount += rule.DiscountOverride;
                }


                // Among rules that set a min net price or a max discount, the one with the
                // smallest NetPriceMin wins.
                if (rule.net_price_min__v != null || rule.discount_override_max__v != null)
                {
                    // Currently only one rule will be applied and it should set the min net price override, max discount override 
                    // or neither.
                    if (minNetPriceRule == null || minNetPriceRule.NetPriceMin > rule.NetPriceMin)
                    {
                        minNetPriceRule = rule;
                    }
                }
            }

            // The chosen rule sets exactly one limit: the min net price if it has one, otherwise
            // its max discount. The other limit is cleared.
            if (minNetPriceRule != null)
            {
                if (minNetPriceRule.net_price_min__v != null)
                {
                    // Min net price is highest priority. Remove any max discount override.
                    line.MinNetPriceOverride = minNetPriceRule.net_price_min__v.Value;
                    line.MaxDiscountOverride = null;
                }
                else if (minNetPriceRule.discount_override_max__v != null)
                {
                    line.MaxDiscountOverride = minNetPriceRule.discount_override_max__v.Value;
                    line.MinNetPriceOverride = null;
                }
            }

            if (discount > decimal.One)
            {
                discount = decimal.One;
            }

            decimal lineDiscount = discount;


            // When both the field definition and a calculation path exist, the discount is rounded
            // to the field's scale. Example: scale 2 turns 0.285 into 0.29 (midpoint away from
            // zero).
            if (lineRuleDiscField != null && line.OrderLine.discount_calculation_path__v is not null) // new discount criteria
            {
                lineDiscount = Math.Round(lineDiscount, lineRuleDiscField.Scale, MidpointRounding.AwayFromZero);
            }

            decimal ruleLineDisc = line.OrderLine.discount_calculation_path__v is not null ? lineDiscount : discount;

            // The applied discount is replaced when a smart edit is running, the rule discount
            // changed, an override reset applies outside recalculation, or the discount had come
            // from free goods that the line no longer has.
            if (VMOrder.SmartEditInProgress || ruleLineDisc != line.OrderLine.line_discount_rule__v ||
                (!VMOrder.Recalculate && line.ResetOverrideDiscounts()) ||
                        // check for user changed 0 discount from free goods
                        (line.OrderLine.IsDiscountFromFreeGoods is not null && line.OrderLine.IsDiscountFromFreeGoods.Value && !line.OrderLine.HasFreeGoods()))
            {
                // When (native) free goods rules are being used and option to disable rebate mixing is enabled,
                // Portal free goods written off to 0 and set discount to 0.
                if (_isDisableRebateMixing && (line.OrderLine.HasFreeGoods() || line.OrderLine.IsDiscountFromFreeGoods == true))
                {
                    line.OrderLine.line_discount__v = 0;
                    line.OrderLine.IsDiscountFromFreeGoods = true;
                }
                else
                {
                    // The calculation path is cleared whenever the applied discount is rewritten.
                    // The next pass then compares without rounding unless the path is set again.
                    line.OrderLine.line_discount__v = ruleLineDisc;
                    line.OrderLine.IsDiscountFromFreeGoods = false;
                }

                line.OrderLine.discount_calculation_path__v = null;
            }

            // Two net prices are kept. The rule net price uses the rule discount and the net price
            // uses the applied discount. Example: list 50 with a rule discount of 0.28 gives 36,
            // while a user discount of 0.10 gives 45.
            line.OrderLine.line_discount_rule__v = ruleLineDisc;
            line.OrderLine.net_price_rule__v = line.OrderLine.list_price_rule__v * (1 - line.OrderLine.line_discount_rule__v);
            line.OrderLine.net_price__v = line.OrderLine.list_price_rule__v * (1 - line.OrderLine.line_discount__v);
        }

        private void SetProductDiscount(VMOrderLine line)
        {
            UpdateLineDiscount(line);
        }

        /// <summary>
        /// Rebuilds the line's payment options from its payment terms. It decides whether the
        /// user's payment choice must give way to the new rule term, and mirrors both values onto
        /// any kit item lines.
        /// </summary>
        private void SetProductPayment(VMOrderLine line)
        {
            int oldCount = line.PaymentOptions.Count;
            line.PaymentOptions.Replace(GetPaymentOptions(line.PaymentTerms));

            string newTerms = GetTermStr(line.PaymentTerms);
            // If the rule term value has changed update payment value. 
            if (newTerms != line.OrderLine.payment_rule__v)
            {
                line.OrderLine.payment__v = newTerms;
                foreach(VMKitItemOrderLine kitLine in line.GetKitItemLines())
                {
                    kitLine.OrderLine.payment__v = line.OrderLine.payment__v;
                }
            }
            // Else if there is only one payment term there is nothing the user could have selected 
            // so if one now applies update the value
            else if (line.PaymentOptions.Count == 0)
            {
                // With no options now, the user's value is only replaced if options existed
                // before. A line that never had options keeps what was entered.
                if (oldCount != 0)
                {
                    line.OrderLine.payment__v = newTerms;
                    foreach (VMKitItemOrderLine kitLine in line.GetKitItemLines())
                    {
                        kitLine.OrderLine.payment__v = line.OrderLine.payment__v;
                    }
                }
            }
            // Else if the current payment value is not in the current list of possible options 
            // (most likely from manually entering a value), update the payment term value.
            else if (line.PaymentOptions.All(x => x.Name != line.OrderLine.payment__v))
            {
                line.OrderLine.payment__v = newTerms;
                foreach (VMKitItemOrderLine kitLine in line.GetKitItemLines())
                {
                    kitLine.OrderLine.payment__v = line.OrderLine.payment__v;
                }
            }

            // The rule term is always stored and copied to kit items, so the next pass compares
            // against it.
            line.OrderLine.payment_rule__v = newTerms;
            foreach (VMKitItemOrderLine kitLine in line.GetKitItemLines())
            {
                kitLine.OrderLine.payment_rule__v = line.OrderLine.payment_rule__v;
            }
        }

        /// <summary>
        /// Combines a brand's rules into a brand discount, a max discount override, and description
        /// and suggestion texts, then copies the discount onto the brand's lines. Brand ids not in
        /// BrandDiscounts are ignored.
        /// </summary>
        private void SetBrandDiscount(string id)
        {
            OrderBrand brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == id);
            if (brand is null)
            {
                return;
            }
    
            StringBuilder message = new StringBuilder();
            StringBuilder suggestion = new StringBuilder();
            decimal discount = 0;
            decimal? maxDiscountOverride = null;
            Field brandRuleDiscField = _metadataProvider.GetFieldDefn("order_line__v", "brand_discount_rule__v", true);
            foreach (OrderRule rule in brand.Rules)
            {
                if (_levelRebateAddtion == 1)
                {
                    // Rules combine the same way as line discounts: compounding when
                    // _levelRebateAddtion is 1, additive otherwise. Unlike line discounts, the sum
                    // is not capped at 1.
                    discount += (decimal.One - discount) * rule.DiscountOverride;
                }
                else
                {
                    discount += rule.DiscountOverride;
                }

                AppendMsg(message, rule.rule_description__v);
                
                if (rule.ShowSuggestion)
                {
                    AppendMsg(suggestion, rule.suggestion_text__v);
                }

                if (rule.discount_override_max__v != null)
                {
                    if (maxDiscountOverride == null || rule.discount_override_max__v > maxDiscountOverride)
                    {
                        maxDiscountOverride = rule.DiscountOverrideMax;
                    }
                }
            }
            // The largest rule maximum becomes the brand's MaxDiscountOverride, or 1 when no rule
            // sets one.
            brand.MaxDiscountOverride = (maxDiscountOverride ?? 1);

            decimal discountBrand = discount;
            decimal discountRuleBrand = brand.DiscountRule;
            // Both the new value and the stored rule value are rounded to the field scale before
            // comparing. A change that disappears after rounding is not treated as a rule change.
            if (brandRuleDiscField != null)
            {
                discountBrand = Math.Round(discountBrand, brandRuleDiscField.Scale, MidpointRounding.AwayFromZero);
                discountRuleBrand = Math.Round(brand.DiscountRule, brandRuleDiscField.Scale, MidpointRounding.AwayFromZero);
            }

            // A brand discount the user changed away from the rule value is kept unless the rule
            // value changes, a smart edit is running, or an override reset applies outside
            // recalculation.
            if (VMOrder.SmartEditInProgress || discountRuleBrand != discountBrand
                || discountRuleBrand == discountBrand && discountRuleBrand == brand.Discount
                || (!VMOrder.Recalculate && brand.ResetOverrideDiscounts()))
            {
                brand.Discount = discountBrand;
            }

            brand.DiscountRule = discountBrand;

            // The best price category is only computed when the static BEST_BRAND_DISCOUNT switch
            // is on.
            if (OrderRule.BEST_BRAND_DISCOUNT)
            {
                brand.BestPriceCategory = GetBestPriceCategory(brand.Rules);
            }

            brand.Description = message.ToString();
            brand.Suggestion = suggestion.ToString();

            // update the order lines too
            foreach (VMOrderLine ol in brand.Lines)
            {
                // Kits and kit items are skipped, so they never carry brand discount values.
                if (!ol.Product.IsKit && !ol.Product.IsKitItem)
                {
                    ol.OrderLine.brand_discount_rule__v = brand.DiscountRule;
                    ol.OrderLine.brand_discount__v = brand.Discount;
                }
            }
        }

        /// <summary>
        /// Brand-level counterpart of SetProductPayment: the same three cases decide whether the
        /// user's brand payment gives way to the new rule term.
        /// </summary>
        private void SetBrandPayment(string id)
        {
            OrderBrand brand = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == id);
            if (brand is null)
            {
                return;
            }

            int oldCount = brand.PaymentOptions.Count;
            brand.PaymentOptions.Replace(GetPaymentOptions(brand.PaymentTerms));

            // If the ruled term value has changed update payment value. 
            string newTerms = GetTermStr(brand.PaymentTerms);
            if (brand.PaymentRule != newTerms)
            {
                brand.Payment = newTerms;
            }
            // Else if there is only one payment term there is nothing the user could have selected 
            // so if one now applies update the value
            else if (brand.PaymentOptions.Count == 0)
            {
                if (oldCount != 0)
                {
                    brand.Payment = newTerms;
                }
            }
            // Else if the current payment value is not in the current list of possible options 
            // (most likely from manually entering a value), update the payment term value.
            else if (brand.PaymentOptions.All(x => x.Name != brand.Payment))
            {
                brand.Payment = newTerms;
            }

            brand.PaymentRule = newTerms;

            StringBuilder message = new StringBuilder();
            StringBuilder suggestion = new StringBuilder();
            // Description and suggestion texts are built only when a rule term applies. Otherwise
            // they are reset to empty strings.
            if (brand.PaymentRule != String.Empty)
            {
                foreach (OrderRule rule in brand.PaymentTerms)
                {
                    AppendMsg(message, rule.rule_description__v);

                    if (rule.ShowSuggestion)
                    {
                        AppendMsg(suggestion, rule.suggestion_text__v);
                    }
                }
            }

            brand.PaymentDescription = message.ToString();
            brand.PaymentSuggestion = suggestion.ToString();

            // update orderline
            foreach (VMOrderLine ol in brand.Lines)
            {
                ol.OrderLine.payment_brand_rule__v = brand.PaymentRule;
                ol.OrderLine.payment_brand__v = brand.Payment;
            }
        }

        /// <summary>
        /// Combines a group's rules into a group discount, limit and texts, in the same way as
        /// SetBrandDiscount. It does not touch the lines; the caller pushes the values onto them
        /// afterwards through setGroupDiscountsOnLine.
        /// </summary>
        private void SetGroupDiscount(OrderGroup group)
        {
            decimal discount = 0;
            StringBuilder message = new StringBuilder();
            StringBuilder suggestion = new StringBuilder();
            decimal? maxDiscountOverride = null;
            Field groupRuleDiscField = _metadataProvider.GetFieldDefn("order_line__v", "group_discount_rule__v", true);
            foreach (OrderRule rule in group.Rules)
            {
                if (_levelRebateAddtion == 1)
                {
                    discount += (decimal.One - discount) * rule.DiscountOverride;
                }
                else
                {
                    discount += rule.DiscountOverride;
                }

                AppendMsg(message, rule.rule_description__v);

                if (rule.ShowSuggestion)
                {
                    AppendMsg(suggestion, rule.suggestion_text__v);
                }

                if (rule.discount_override_max__v != null)
                {
                    if (maxDiscountOverride == null || rule.discount_override_max__v > maxDiscountOverride)
                    {
                        maxDiscountOverride = rule.DiscountOverrideMax;
                    }
                }
            }
            // Unlike brands, a group with no rule maximum keeps MaxDiscountOverride as null rather
            // than 1.
            group.MaxDiscountOverride = maxDiscountOverride;

            decimal discountGroup = discount;
            decimal discountRuleGroup = group.DiscountRule;
            if (groupRuleDiscField != null)
            {
                discountGroup = Math.Round(discountGroup, groupRuleDiscField.Scale, MidpointRounding.AwayFromZero);
                discountRuleGroup = Math.Round(group.DiscountRule, groupRuleDiscField.Scale, MidpointRounding.AwayFromZero);
            }

            // The same overwrite rule as for brands: the user's group discount survives until the
            // rounded rule value changes, a smart edit runs, or a reset applies.
            if (VMOrder.SmartEditInProgress || discountRuleGroup != discountGroup
                || discountRuleGroup == discountGroup && discountRuleGroup == group.Discount
                || (!VMOrder.Recalculate && group.ResetOverrideDiscounts()))
            {
                group.Discount = discountGroup;
            }

            group.DiscountRule = discountGroup;
            group.Description = message.ToString();
            group.Suggestion = suggestion.ToString();
        }
        #endregion
    }
}
