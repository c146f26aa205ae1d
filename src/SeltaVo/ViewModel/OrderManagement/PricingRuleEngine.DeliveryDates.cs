/*
 * Computes discount and net-amount figures for order lines and checks an order's delivery dates
 * and its quantity and list-value limits against the rules in VMOrder.Rules. The discount helpers
 * combine line, brand, group and order discounts in one of two ways, chosen by
 * _isSimpleRebateAddition: plain addition, or each discount applied to the share still
 * undiscounted. Either way the result is capped at 1. Delivery validation reads _order and VMOrder
 * and only adds to VMOrder.DeliveryMinimumDays, DeliveryOrderWindow, DeliveryWarnings and each
 * line's DeliveryWarning and BundlePackConflicts; ClearDeliveryTimeWindowWarnings empties all of
 * these except DeliveryWarnings, so entries in them build up across runs until it is called. The
 * quantity and value checks store the violated rule on the line, or null when the line is within
 * its limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.Repository;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        /// <summary>
        /// Applies the discount as the factor (1 - discount). With _roundOnTotalPrice the
        /// discounted list amount is rounded once. Otherwise the unit price is rounded and then
        /// multiplied by quantity, so any rounding on the unit price is multiplied too. Example at
        /// scale 2, discount 0, price 1.115, quantity 10, list amount 11.15: the per-unit path
        /// gives 1.12 × 10 = 11.20, while the total path gives 11.15.
        /// </summary>
        private decimal CalculateLineNetAmount(VMOrderLine line, decimal discount)
        {
            decimal nAmount = 0m;
            decimal baseDiscountFactor = 1 - discount;

            if (_roundOnTotalPrice)
            {
                nAmount = Math.Round(line.OrderLine.list_amount__v * baseDiscountFactor, _currencyRoundingScale, MidpointRounding.AwayFromZero);
            }
            else
            {
                nAmount = Math.Round(line.OrderLine.list_price_rule__v * baseDiscountFactor, _currencyRoundingScale, MidpointRounding.AwayFromZero) * line.OrderLine.LineQuantity;
            }

            return nAmount;
        }

        /// <summary>
        /// Combines the line discount with the brand discount. Simple mode: 0.1 + 0.2 = 0.3.
        /// Compound mode: 0.1 + (1 - 0.1) × 0.2 = 0.28. The result is then capped and rounded.
        /// </summary>
        private decimal CalculateBrandDiscount(VMOrderLine line)
        {
            decimal value = line.OrderLine.line_discount__v;
            // The field definition is used only for its Scale. If it comes back null, the value is
            // returned unrounded.
            global::Metadata.SeltaVo.Metadata.VaultObject.Field discountField = _metadataProvider.GetFieldDefn("order_line__v", "brand_discount__v", true);

            if (_isSimpleRebateAddition)
            {
                value += line.OrderLine.brand_discount__v;
            }
            else
            {
                value += (1 - value) * line.OrderLine.brand_discount__v;
            }

            // Simple addition can pass 100%, for example 0.7 + 0.5 = 1.2, which becomes 1.
            // Compound mode stays at or below 1 whenever each discount is between 0 and 1.
            if (value > 1)
            {
                value = 1;
            }

            if (discountField != null)
            {
                value = Math.Round(value, discountField.Scale, MidpointRounding.AwayFromZero);
            }

            return value;
        }

        private decimal CalculateGroupDiscount(VMOrderLine line)
        {
            decimal value = line.OrderLine.line_discount__v;
            global::Metadata.SeltaVo.Metadata.VaultObject.Field discountField = _metadataProvider.GetFieldDefn("order_line__v", "group_discount__v", true);

            if (_isSimpleRebateAddition)
            {
                value += line.OrderLine.brand_discount__v;
                value += line.OrderLine.group_discount__v;
            }
            else
            {
                value += (1 - value) * line.OrderLine.brand_discount__v;
                // Each step uses the value already updated, so the result equals 1 - (1 - line)(1
                // - brand)(1 - group).
                value += (1 - value) * line.OrderLine.group_discount__v;
            }

            if (value > 1)
            {
                value = 1;
            }

            if (discountField != null)
            {
                value = Math.Round(value, discountField.Scale, MidpointRounding.AwayFromZero);
            }

            return value;
        }

        private void CalculateTotalDiscount(VMOrderLine line)
        {
            decimal value = line.OrderLine.line_discount__v;

            _metadataProvider.GetFieldDefn("order_line__v", "total_discount__v", true);

            if (_isSimpleRebateAddition)
            {
                value += line.OrderLine.brand_discount__v;
                value += line.OrderLine.group_discount__v;
                value += line.OrderLine.order_discount__v;
            }
            else
            {
                value += (1 - value) * line.OrderLine.brand_discount__v;
                value += (1 - value) * line.OrderLine.group_discount__v;
                value += (1 - value) * line.OrderLine.order_discount__v;
            }
            if (value > 1)
            {
                value = 1;
            }

            line.OrderLine.total_discount__v = value;

            line.OrderLine.CalculateNetAmount(_roundOnTotalPrice, _currencyRoundingScale, line.UseAmountForDiscount());
        }

        /// <summary>
        /// Append a message to a string builder with an optional delimiter between them.
        /// </summary>
        /// <param name="builder">accumulated messages</param>
        /// <param name="msg">message added to the string builder</param>
        internal static void AppendMsg(StringBuilder builder, string msg)
        {
            // A null or empty message is skipped, so no separator is added without text after it.
            if (String.IsNullOrEmpty(msg))
            {
                return;
            }

            // The separator goes only between messages: appending "A" and then "B" gives "A; B".
            if (builder.Length > 0)
            {
                builder.Append("; ");
            }

            builder.Append(msg);
        }

        /// <summary>
        /// Resets the order-level spacing and window results and every line's window warnings and
        /// bundle/pack conflicts. VMOrder.DeliveryWarnings is not cleared here.
        /// </summary>
        private void ClearDeliveryTimeWindowWarnings()
        {
            VMOrder.DeliveryMinimumDays.Clear();
            VMOrder.DeliveryOrderWindow.Clear();

            foreach (VMOrderLine line in VMOrder.SafeOrderLines)
            {
                line.DeliveryWarning.Clear();
                line.BundlePackConflicts.Clear();
            }
        }

        /// <summary>
        /// Validate delivery dates on order lines after the manual delivery dates are updated
        /// </summary>
        private void ValidateDeliveryDates(HashSet<VMOrderLine> lines)
        {
            // Checks the order-level dates first, then each line in the set. Because the set is a
            // HashSet, each line is validated once per call.
            ValidateOrderDeliveryDates();

            foreach (var line in lines)
                ValidateOrderLineDeliveryDate(line);
        }

        /// <summary>
        /// Collects the order's reference dates. The minimum-spacing rule is checked only for
        /// delivery orders or orders with more than one split date. The delivery-window rules are
        /// checked last.
        /// </summary>
        private void ValidateOrderDeliveryDates()
        {
            List<OrderRule> orderRules = VMOrder.Rules.GetOrderDeliveryWindow();

            OrderRule orderMinimum = VMOrder.Rules.GetOrderMinimumWindow();
            List<DateTime> currentOrderDates = new List<DateTime>();

            // if we do not have any splits or the parent order is a delivery order we will use the order date as reference. 
            // Note that this path is possible ONLY for draft orders since we cannot edit dates on inactive ones.
            if ((VMOrder.DeliveryDates.Count == 0 || _order.delivery_order__v) && _order.delivery_date__v != null)
            {
                currentOrderDates.Add(_order.delivery_date__v.Value);
            }
            else
            {
                // With split dates, each split that has a date becomes a reference date, and
                // splits without a date are skipped. With no splits and no order date, this loop
                // does not run and the list stays empty.
                for (int i = 0; i < VMOrder.DeliveryDates.Count; i++)
                {
                    if (VMOrder.DeliveryDates[i].Date != null)
                    {
                        currentOrderDates.Add(VMOrder.DeliveryDates[i].Date.Value);
                    }
                }
            }

            // If this is a Delivery Order, Each delivery date must comply with the Order Minimum Time Frame Delivery Rule, relative to the other dates
            if (_order.delivery_order__v || VMOrder.DeliveryDates.Count > 1)
            {
                // Two or more conflicting minimum-window rules make the spacing impossible to
                // check. In that case a configuration warning naming their price books is added
                // instead of any spacing result.
                List<OrderRule> conflictRules = VMOrder.Rules.GetMinimumWindowConflictRules();
                if (conflictRules.Count < 2)
                {
                    if (orderMinimum != null)
                    {
                        // With no split dates, the order's own date is compared with sibling
                        // orders under the same parent. The query excludes this order and voided
                        // orders, and the two bind values fill the two placeholders in order:
                        // parent id, then this order's id.
                        if (VMOrder.DeliveryDates.Count == 0)
                        {
                            if (_order.delivery_date__v != null && !string.IsNullOrEmpty(_order.parent_order__v))
                            {
                                List<MOrder> otherOrders = new List<MOrder>();
                                IDataService ds = DataServiceFactory.GetInstance();
                                ds.ObjectName = "order__v";
                                ds.SelectFields = new HashSet<string> { "id", "delivery_date__v" };
                                ds.WhereClause = "parent_order__v = ? and id <> ? and order_status__v != 'voided__v'";
                                ds.SetBindVariables(new List<object> { _order.parent_order__v, this._order.id });
                                ds.Execute(true);

                                foreach (SObject obj in ds.GetSObjects())
                                {
                                    otherOrders.Add(obj as MOrder);
                                }

                                // Siblings are walked in delivery-date order. The loop stops at
                                // the first one that is too close, so this order's date is
                                // recorded at most once.
                                otherOrders.Sort(MOrder.CompareByDeliveryDate);
                                
                                foreach (var otherOrder in otherOrders)
                                {
                                    if (otherOrder.delivery_date__v != null)
                                    {
                                        // The gap is absolute and includes any time of day, and
                                        // the test is strict. With a minimum of 7, a gap of 4 days
                                        // is flagged, but a gap of exactly 7.0 days is not.
                                        if (Math.Abs((_order.delivery_date__v.Value - otherOrder.delivery_date__v.Value).TotalDays) < orderMinimum.min_delivery_time_frame__v)
                                        {
                                            VMOrder.DeliveryMinimumDays.Add(new Tuple<DateTime, OrderRule>(_order.delivery_date__v.Value, orderMinimum));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (_order.delivery_order__v && _order.delivery_date__v != null && VMOrder.DeliveryDates.Count > 1)
                        {
                            // For a delivery order with several splits, each split date is
                            // compared with the order's date. The first split equal to that date
                            // is the order's own entry and is skipped via datesFlag. A second
                            // equal split counts as a 0-day gap and is flagged.
                            bool datesFlag = true;
                            for (int count = 0; count < VMOrder.DeliveryDates.Count; count++)
                            {
                                if (VMOrder.DeliveryDates[count].Date != null)
                                {
                                    if (VMOrder.DeliveryDates[count].Date.Value == _order.delivery_date__v.Value && datesFlag)
                                    {
                                        datesFlag = false;
                                        continue;
                                    }

                                    if (Math.Abs((VMOrder.DeliveryDates[count].Date.Value - _order.delivery_date__v.Value).TotalDays) < orderMinimum.min_delivery_time_frame__v)
                                    {
                                        VMOrder.DeliveryMinimumDays.Add(new Tuple<DateTime, OrderRule>(_order.delivery_date__v.Value, orderMinimum));
                                        break;
                                    }
                                }
                            }
                        }
                        else if (VMOrder.DeliveryDates.Count > 1)
                        {
                            // Compares every pair of split entries, skipping an entry paired with
                            // itself. Both dates of a pair that is too close are recorded, once
                            // per distinct date. The inner break moves on to the next i after its
                            // first close partner.
                            for (int i = 0; i < VMOrder.DeliveryDates.Count; i++)
                            {
                                for (int j = 0; j < VMOrder.DeliveryDates.Count; j++)
                                {
                                    if (VMOrder.DeliveryDates[i] != VMOrder.DeliveryDates[j])
                                    {
                                        if (VMOrder.DeliveryDates[i].Date != null
                                            && VMOrder.DeliveryDates[j].Date != null
                                            && Math.Abs((VMOrder.DeliveryDates[i].Date.Value - VMOrder.DeliveryDates[j].Date.Value).TotalDays) < orderMinimum.min_delivery_time_frame__v)
                                        {
                                            if (!VMOrder.DeliveryMinimumDays.Any(x => x.Item1 == VMOrder.DeliveryDates[j].Date.Value))
                                            {
                                                VMOrder.DeliveryMinimumDays.Add(new Tuple<DateTime, OrderRule>(VMOrder.DeliveryDates[j].Date.Value, orderMinimum));
                                            }

                                            if (!VMOrder.DeliveryMinimumDays.Any(x => x.Item1 == VMOrder.DeliveryDates[i].Date.Value))
                                            {
                                                VMOrder.DeliveryMinimumDays.Add(new Tuple<DateTime, OrderRule>(VMOrder.DeliveryDates[i].Date.Value, orderMinimum));
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The entries are only sorted, not grouped. They are sorted by date and
                        // written back into the same collection, which includes any entries left
                        // from earlier runs.
                        List<Tuple<DateTime, OrderRule>> groupedByDates = VMOrder.DeliveryMinimumDays.OrderBy(x => x.Item1).ToList();
                        VMOrder.DeliveryMinimumDays.Clear();
                        VMOrder.DeliveryMinimumDays.AddRange(groupedByDates);
                    }
                }
                else
                {
                    // In the default text, {0} receives the order name and {1} receives the price
                    // book list.
                    string format = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})");
                    StringBuilder message = new StringBuilder();

                    // Takes distinct, non-empty price book values in first-seen order and joins
                    // them with ";;". For example, PB1, PB2, PB1 becomes "PB1;;PB2".
                    List<string> pricebooks = conflictRules.Where(x => !string.IsNullOrEmpty(x.price_book__v)).ToList().Select(x => x.price_book__v).Distinct().ToList();
                    for (int i = 0; i < pricebooks.Count; i++)
                    {
                        message.Append(pricebooks[i]);
                        if (i != pricebooks.Count - 1)
                        {
                            message.Append(";;");
                        }
                    }

                    string warningMessage = string.Format(format, VMOrder.Order.name__v, message);

                    // The exact text is added once, so repeated validation does not stack
                    // identical warnings.
                    if (!VMOrder.DeliveryWarnings.Contains(warningMessage))
                    {
                        VMOrder.DeliveryWarnings.Add(warningMessage);
                    }
                }

            }

            // Each delivery date must come within the same Delivery Rule as the order date
            if (!CheckDateConflictDeliveryRules(orderRules))
            {
                // Reached only when the order window rules do not conflict; otherwise a conflict
                // warning is raised in the else branch.
                List<OrderRule> filteredDeliveryRules = orderRules;
                List<OrderRule> boundedRules = null;

                //If order has an bound rules, filter rules out then add the rule back to the window if the date is limited by it
                if (orderRules.Any(x => x.limit_bound__v))
                {
                    // When any rule is limit-bound, only bound rules decide whether a date is
                    // valid. Unbound rules are set aside and attached to an invalid date only if
                    // that date fails them.
                    filteredDeliveryRules = orderRules.Where(x => x.limit_bound__v).ToList();
                    boundedRules = orderRules.Where(x => !x.limit_bound__v).ToList();
                }

                HashSet<DateTime> availableDates = new HashSet<DateTime>();

                foreach (OrderRule rule in filteredDeliveryRules)
                {
                    // A rule with neither a start nor an end date cannot make a date available.
                    if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null))
                    {
                        foreach (DateTime date in currentOrderDates)
                        {
                            if (rule.IsDeliveryWindowSatified(date))
                            {
                                availableDates.Add(date);
                            }
                        }
                    }
                }

                // Except also removes duplicates, so two splits on the same invalid date produce
                // one entry. If no rule makes any date available, every reference date is invalid;
                // with no order rules at all, each date gets an entry with an empty rule set.
                List<DateTime> invalidDates = currentOrderDates.Except(availableDates).ToList();

                foreach (DateTime date in invalidDates)
                {
                    // An existing key is reused, so its rule set keeps growing across calls until
                    // the clear method runs.
                    if (!VMOrder.DeliveryOrderWindow.ContainsKey(date))
                    {
                        VMOrder.DeliveryOrderWindow[date] = new HashSet<OrderRule>();
                    }

                    foreach (OrderRule rule in filteredDeliveryRules)
                    {
                        VMOrder.DeliveryOrderWindow[date].Add(rule);
                    }

                    if (boundedRules != null)
                    {
                        foreach (OrderRule rule in boundedRules)
                        {
                            if (!rule.IsDeliveryWindowSatified(date))
                            {
                                VMOrder.DeliveryOrderWindow[date].Add(rule);
                            }
                        }
                    }
                }
            }
            else
            {
                AddDateConflictWarning(orderRules, null, ConflictSource.Order);
            }
        }

        /// <summary>
        /// Returns true when any two different rules conflict according to
        /// RulesForOrder.DateConflict. Each pair is tried in both orders. A list with fewer than
        /// two rules always returns false.
        /// </summary>
        public bool CheckDateConflictDeliveryRules(List<OrderRule> rules)
        {
            if (rules.Count < 2)
            {
                return false;
            }

            foreach (var ruleOne in rules)
            {
                foreach (var ruleTwo in rules)
                {
                    if (ruleOne != ruleTwo && RulesForOrder.DateConflict(ruleOne, ruleTwo))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the same price-book conflict text as the spacing check. For a line, the text uses
        /// the product name and is also recorded in the line's BundlePackConflicts with its source.
        /// For the order, it uses the order name. In both cases the text is added to the order's
        /// DeliveryWarnings once.
        /// </summary>
        private void AddDateConflictWarning(List<OrderRule> rules, VMOrderLine? line, ConflictSource source)
        {
            string format = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})");
            StringBuilder message = new StringBuilder();

            List<string> pricebooks = rules.Where(x => !string.IsNullOrEmpty(x.price_book__v)).ToList().Select(x => x.price_book__v).Distinct().ToList();
            for (int i = 0; i < pricebooks.Count; i++)
            {
                message.Append(pricebooks[i]);
                if (i != pricebooks.Count - 1)
                {
                    message.Append(";;");
                }
            }

            string warningMessage = string.Empty;
            if (line != null)
            {
                warningMessage = string.Format(format, line.Product.Product.name__v, message);
                line.BundlePackConflicts.Add(new Tuple<string, OrderLine.ConflictSource>(warningMessage, source));
            }
            else
            {
                warningMessage = string.Format(format, VMOrder.Order.name__v, message);
            }

            if (!VMOrder.DeliveryWarnings.Contains(warningMessage))
            {
                VMOrder.DeliveryWarnings.Add(warningMessage);
            }
        }

        private void ValidateOrderLineDeliveryDate(VMOrderLine line)
        {
            //We do not need a validation here if line is a bundle and pack because the child lines have delivery date validation and pack do not contain own delivery dates.
            if (line.IsBundlePack)
            {
                return;
            }

            // Brand, group and product window rules are gathered tier by tier. A tier whose rules
            // conflict contributes no rules and raises a conflict warning instead. Rules without a
            // start or end date are dropped here, so the checks below can rely on every kept rule
            // having one.
            List<OrderRule> brandRules = new List<OrderRule>();
            if (line.Product.Brand != null)
            {
                List<OrderRule> tempBrandRules = VMOrder.Rules.GetBrandDeliveryWindow(line.Product.Brand.id);

                if (!CheckDateConflictDeliveryRules(tempBrandRules))
                {
                    foreach (var rule in tempBrandRules)
                    {
                        if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null)) brandRules.Add(rule);
                    }
                }
                else
                {
                    AddDateConflictWarning(tempBrandRules, line, ConflictSource.Brand);
                }
            }

            List<OrderRule> groupRules = new List<OrderRule>();
            // With no explicit product group on the line, the rules of every group of the product
            // are pooled. Each group is conflict-checked on its own, so a conflict in one group
            // drops only that group's rules.
            if (String.IsNullOrEmpty(line.OrderLine.product_group__v))
            {
                foreach (string groupId in line.Product.GroupIds)
                {
                    List<OrderRule> tempGroupRules = VMOrder.Rules.GetGroupDeliveryWindow(groupId);

                    if (!CheckDateConflictDeliveryRules(tempGroupRules))
                    {
                        foreach (var rule in tempGroupRules)
                        {
                            if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null)) groupRules.Add(rule);
                        }
                    }
                    else
                    {
                        AddDateConflictWarning(tempGroupRules, line, ConflictSource.Group);
                    }
                }
            }
            else
            {
                List<OrderRule> tempGroupRules = VMOrder.Rules.GetGroupDeliveryWindow(line.OrderLine.product_group__v);

                if (!CheckDateConflictDeliveryRules(tempGroupRules))
                {
                    foreach (var rule in tempGroupRules)
                    {
                        if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null)) groupRules.Add(rule);
                    }
                }
                else
                {
                    AddDateConflictWarning(tempGroupRules, line, ConflictSource.Group);
                }
            }

            List<OrderRule> productRules = new List<OrderRule>();
            List<OrderRule> tempProductRules = VMOrder.Rules.GetProductDeliveryWindow(line.Product.Product.id);

            if (!CheckDateConflictDeliveryRules(tempProductRules))
            {
                foreach (var rule in tempProductRules)
                {
                    if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null)) productRules.Add(rule);
                }
            }
            else
            {
                // Conflicts among product-level rules are tagged with ConflictSource.Line.
                AddDateConflictWarning(tempProductRules, line, ConflictSource.Line);
            }

            // If there are no splits, or the order is a delivery order, the order's date is used,
            // but only when quantity plus free goods is positive. For example, quantity 0 with 2
            // free goods still counts. With splits, a split's date is used only when this line
            // ships something in it. SplitQuantity is indexed in parallel with DeliveryDates, so
            // it needs at least as many entries.
            List<DateTime> currentOrderDates = new List<DateTime>();

            // we do not have any splits. Use order date for reference. Note that this path is possible ONLY for draft orders since we cannot edit dates on inactive ones.
            if (VMOrder.DeliveryDates.Count == 0)
            {
                if (_order.delivery_date__v != null && line.OrderLine.LineQuantity + line.OrderLine.free_goods__v > 0)
                {
                    currentOrderDates.Add(_order.delivery_date__v.Value);
                }
            }
            else if (VMOrder.Order.delivery_order__v)
            {
                if (_order.delivery_date__v != null && line.OrderLine.LineQuantity + line.OrderLine.free_goods__v > 0)
                {
                    currentOrderDates.Add(_order.delivery_date__v.Value);
                }
            }
            else
            {
                for (int i = 0; i < VMOrder.DeliveryDates.Count; i++)
                {
                    if (line.SplitQuantity[i] > 0)
                    {
                        if (VMOrder.DeliveryDates[i].Date != null)
                        {
                            currentOrderDates.Add(VMOrder.DeliveryDates[i].Date.Value);
                        }
                    }
                }
            }

            // Each tier is judged on its own, and empty tiers are skipped. A date must satisfy at
            // least one rule of every non-empty tier, so failing the group tier is reported even
            // if the brand tier passes.
            foreach (var currentDeliveryRules in new List<List<OrderRule>> { brandRules, groupRules, productRules })
            {
                if (currentDeliveryRules.Count == 0 || currentOrderDates.Count == 0) continue;

                // Check conflict rules within the current rule type, over Group rules, check over brands
                bool flag = currentDeliveryRules == groupRules ? groupRules.Select(x => x.Product.Product.id).Distinct().Count() <= 1 : true;
                HashSet<DateTime> availableDates = new HashSet<DateTime>();

                List<OrderRule> filteredDeliveryRules = currentDeliveryRules;
                List<OrderRule> boundedRules = null;

                //If order has an bound rules, filter rules out then add the rule back to the window if the date is limited by it
                if (flag && currentDeliveryRules.Any(x => x.limit_bound__v))
                {
                    filteredDeliveryRules = currentDeliveryRules.Where(x => x.limit_bound__v).ToList();
                    boundedRules = currentDeliveryRules.Where(x => !x.limit_bound__v).ToList();
                }

                foreach (OrderRule rule in filteredDeliveryRules)
                {
                    foreach (DateTime date in currentOrderDates)
                    {
                        if (rule.IsDeliveryWindowSatified(date))
                        {
                            availableDates.Add(date);
                        }
                    }
                }

                List<DateTime> invalidDates = currentOrderDates.Except(availableDates).ToList();

                if (invalidDates.Count > 0)
                {
                    // Each invalid date records the deciding rules, plus any set-aside unbound
                    // rule that the date also fails. Keys and rule sets are merged with any
                    // earlier entries.
                    foreach (DateTime date in invalidDates)
                    {
                        if (!line.DeliveryWarning.ContainsKey(date))
                        {
                            line.DeliveryWarning[date] = new HashSet<OrderRule>();
                        }

                        foreach (OrderRule rule in filteredDeliveryRules)
                        {
                            line.DeliveryWarning[date].Add(rule);
                        }

                        if (boundedRules != null)
                        {
                            foreach (OrderRule rule in boundedRules)
                            {
                                if (!rule.IsDeliveryWindowSatified(date))
                                {
                                    line.DeliveryWarning[date].Add(rule);
                                }
                            }
                        }
                    }
                }
            }
        }

        //Method to be the same way pricing engine identify the rules that should be applied based on a delivery date
        public bool IsLimitedByDeliveryDate(DateTime? date, VMOrderLine? line)
        {
            // Pools brand, group and product window rules without conflict checks. Unlike line
            // validation, it takes every product group even when the line names one. A null date
            // or line, or no rules at all, gives false.
            bool limited = false;
            if (date == null || line == null) return limited;

            List<OrderRule> targetOrderRules = new List<OrderRule>();

            if (line.Product.Brand != null)
            {
                foreach (var rule in VMOrder.Rules.GetBrandDeliveryWindow(line.Product.Brand.id))
                {
                    if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null)) targetOrderRules.Add(rule);
                }
            }

            foreach (string groupId in line.Product.GroupIds)
            {
                foreach (var rule in VMOrder.Rules.GetGroupDeliveryWindow(groupId))
                {
                    if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null)) targetOrderRules.Add(rule);
                }
            }

            foreach (var rule in VMOrder.Rules.GetProductDeliveryWindow(line.Product.Product.id))
            {
                if (rule != null && (rule.delivery_start_date__v != null || rule.delivery_end_date__v != null)) targetOrderRules.Add(rule);
            }

            if (targetOrderRules.Count == 0) return limited;

            // Only the first rule the date satisfies is taken. Every other rule, whether satisfied
            // or not, then counts as remaining.
            List<OrderRule> validDeliveryRule = new List<OrderRule>();
            bool availableDate = false;
            foreach (OrderRule rule in targetOrderRules)
            {
                if (rule.IsDeliveryWindowSatified(date.Value))
                {
                    validDeliveryRule.Add(rule);
                    availableDate = true;
                    break;
                }
            }

            // The date is limited if any remaining rule is limit-bound, or, when no rule is
            // satisfied, if any rule is limit-bound. Example: bound rule A with window W1, unbound
            // rule B with window W2, and a date in W2. B is satisfied first, A remains and is
            // bound, so the result is true.
            if (availableDate)
            {
                List<OrderRule> invalidRules = targetOrderRules.Except(validDeliveryRule).ToList();
                foreach (OrderRule rule in invalidRules)
                {
                    if (rule.limit_bound__v)
                    {
                        limited = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (OrderRule rule in targetOrderRules)
                {
                    if (rule.limit_bound__v)
                    {
                        limited = true;
                        break;
                    }
                }
            }

            return limited;
        }

        /// <summary>
        /// Clears ProductQtyLimt, then keeps the product's limit rule only when the quantity falls
        /// outside [quantity_min__v, quantity_max__v], where a null max means no upper bound.
        /// Example with min 5 and max 20: quantity 3 stores the rule, while quantity 10 stores
        /// null.
        /// </summary>
        private void ValidateProdutQuantityLimit(VMOrderLine line)
        {
            line.ProductQtyLimt = null;

            OrderRule productQuantityLimit = VMOrder.Rules.GetProductQuantityLimit(line.OrderLine.product__v);

            if (productQuantityLimit != null)
            {
                if ((line.OrderLine.LineQuantity >= productQuantityLimit.quantity_min__v) && (!productQuantityLimit.quantity_max__v.HasValue || line.OrderLine.LineQuantity <= productQuantityLimit.quantity_max__v.Value))
                {
                    productQuantityLimit = null;
                }

                line.ProductQtyLimt = productQuantityLimit;
            }

            // If the line's own limit passes, or no limit rule exists, the kit-wide check runs and
            // may overwrite this line's value.
            if (line.ProductQtyLimt == null)
            {
                ValidateKitSumQtyLimit(line);
            }
        }

        /// <summary>
        /// Applies only to kit item lines, and only while kit components are not fixed. The kit
        /// product's limit is tested against the sum of all item quantities. The result, the rule
        /// or null, is assigned to every item line of the kit, replacing any value a sibling set
        /// through its own check.
        /// </summary>
        private void ValidateKitSumQtyLimit(VMOrderLine line)
        {
            VMKitItemOrderLine kitItemLine = line as VMKitItemOrderLine;
            if (kitItemLine == null || VMOrder.KitComponentsFixed)
            {
                return;
            }

            OrderRule productQuantityLimit = VMOrder.Rules.GetProductQuantityLimit(kitItemLine.KitOrderLine.Product.Product.id);

            if (productQuantityLimit != null)
            {
                long kitSumOfQuantity = kitItemLine.KitOrderLine.SumOfItemQuantity();
                if ((kitSumOfQuantity >= productQuantityLimit.quantity_min__v) && (!productQuantityLimit.quantity_max__v.HasValue || kitSumOfQuantity <= productQuantityLimit.quantity_max__v.Value))
                {
                    productQuantityLimit = null;
                }
            }

            foreach (VMKitItemOrderLine kitOrderLine in kitItemLine.KitOrderLine.KitItemLines)
            {
                kitOrderLine.ProductQtyLimt = productQuantityLimit;
            }
        }

        /// <summary>
        /// Uses the rule's quantity_min__v and quantity_max__v as bounds on list_amount__v. Example
        /// with min 100 and no max: an amount of 80 stores the rule, while 150 leaves null.
        /// </summary>
        private void ValidateProductListValueLimit(VMOrderLine line)
        {
            line.ProductListAmtLimit = null;
            
            OrderRule productListValueLimit = VMOrder.Rules.GetProductListValueLimit(line.OrderLine.product__v);

            if (productListValueLimit == null)
            {
                return;
            }
            
            if ((line.OrderLine.list_amount__v >= productListValueLimit.quantity_min__v) &&
                (!productListValueLimit.quantity_max__v.HasValue || line.OrderLine.list_amount__v <= productListValueLimit.quantity_max__v.Value))
            {
                productListValueLimit = null;
            }
            
            line.ProductListAmtLimit = productListValueLimit;
        }
    }
}
