/*
 * Checks order net amounts against configured minimum and maximum limits, working upward from
 * affected lines through their brands and groups to the whole order, and records any rule that is
 * breached on that level's NetAmtLimit or ProductNetAmtLimit. Also deletes order lines, removing
 * their kit lines and cross-product rebates; builds the payment option list from payment rules and
 * configured values; writes debug text; and runs the delivery order calculation.
 * ValidationNetValueLimits is the entry point for the limit checks, and it reads the affected
 * lines of the event being processed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using SeltaVo.Data;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        #region net amount limit
        private void ValidateBrandNetAmountLimit(OrderBrand brand)
        {
            if (brand == null)
            {
                return;
            }

            // The flag is cleared before the rule lookup, so a brand whose limit is met again, or
            // whose rule has gone, loses a stale flag.
            brand.NetAmtLimit = null;

            OrderRule rule = VMOrder.Rules.GetBrandNetValueLimit(brand.Brand.id);
            if (rule == null)
            {
                return;
            }

            // Only lines whose UseAmountForDiscount is true add their net amount; the others add
            // 0. A brand with no counting lines sums to 0, so it is flagged when the minimum is
            // above 0.
            decimal amount = brand.Lines.Sum(line => line.UseAmountForDiscount() ? line.OrderLine.net_amount__v : 0);

            // A breach is below the minimum or above a maximum that is set. With min 100 and max
            // 500, lines of 60 and 30 sum to 90 and are flagged; 300 is not. A null maximum means
            // no upper bound.
            if (amount < rule.quantity_min__v)
            {
                brand.NetAmtLimit = rule;
            }
            else if (rule.quantity_max__v != null &&
                amount > rule.quantity_max__v)
            {
                brand.NetAmtLimit = rule;
            }
        }

        private void ValidateGroupNetAmountLimit(OrderGroup group)
        {
            if (group == null)
            {
                return;
            }

            // Same reset, sum and range check as the brand check, applied to one group's lines.
            group.NetAmtLimit = null;

            OrderRule rule = VMOrder.Rules.GetGroupNetValueLimit(group.Group.id);
            if (rule == null)
            {
                return;
            }

            decimal amount = group.Lines.Sum(line => line.UseAmountForDiscount() ? line.OrderLine.net_amount__v : 0);

            if (amount < rule.quantity_min__v)
            {
                group.NetAmtLimit = rule;
            }
            else if (rule.quantity_max__v != null &&
                amount > rule.quantity_max__v)
            {
                group.NetAmtLimit = rule;
            }
        }

        /// <summary>
        /// Unlike the brand and group checks, an order with no lines is never flagged, even when
        /// its minimum is above 0.
        /// </summary>
        private void ValidateOrderNetAmtLimit()
        {
            VMOrder.NetAmtLimit = null;

            OrderRule rule = VMOrder.Rules.GetOrderNetValueLimit();
            if (rule != null)
            {
                if (VMOrder.OrderLines.Count > 0)
                {
                    decimal orderAmount = VMOrder.OrderLines.Sum(line => line.UseAmountForDiscount() ? line.OrderLine.net_amount__v : 0);

                    if (orderAmount < rule.quantity_min__v)
                    {
                        VMOrder.NetAmtLimit = rule;
                    }
                    else if (rule.quantity_max__v != null &&
                        orderAmount > rule.quantity_max__v)
                    {
                        VMOrder.NetAmtLimit = rule;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the product checks for each affected line, then each distinct brand and group those
        /// lines touch, then the order. The higher levels are checked after the loop, when every
        /// affected line's product check has been done.
        /// </summary>
        private void ValidationNetValueLimits()
        {
            HashSet<string> limitBrands = new HashSet<string>();
            HashSet<string> limitGroups = new HashSet<string>();

            foreach (var line in _eventInProcess.Affected)
            {
                // The product limit compares the line's own net amount and does not check
                // UseAmountForDiscount.
                OrderRule rule = VMOrder.Rules.GetProductNetValueLimit(line.OrderLine.product__v);
                if (rule != null &&
                    (line.OrderLine.net_amount__v < rule.quantity_min__v ||
                    (rule.quantity_max__v != null && line.OrderLine.net_amount__v > rule.quantity_max__v)))
                {
                    line.ProductNetAmtLimit = rule;
                }
                else
                {
                    line.ProductNetAmtLimit = null;
                }

                // The sets remove duplicates, so a brand or group shared by several affected lines
                // is checked once.
                limitBrands.Add(line.Product.Brand.id);
                limitGroups.UnionWith(line.Product.GroupIds);
            }

            foreach (var brandId in limitBrands)
            {
                // A brand with no entry in BrandDiscounts gives null here, which
                // ValidateBrandNetAmountLimit ignores.
                OrderBrand brandDiscount = VMOrder.BrandDiscounts.FirstOrDefault(x => x.Brand.id == brandId);
                ValidateBrandNetAmountLimit(brandDiscount);
            }

            foreach (var groupId in limitGroups)
            {
                if (VMOrder.GroupDiscounts.TryGetValue(groupId, out OrderGroup groupDiscount))
                {
                    ValidateGroupNetAmountLimit(groupDiscount);
                }
            }

            ValidateOrderNetAmtLimit();
        }
        #endregion

        internal OrderRule GetProductListPriceRule(string prod)
        {
            return VMOrder.Rules.GetProductListPriceRule(prod);
        }

        /// <summary>
        /// With removeFreeGoodsCPRLine true, the line is recorded in _removedCrossProducts by
        /// product id, replacing any earlier entry for that product, and its rebates are left
        /// alone. Otherwise cross-product rebates for the product are removed, and brand or group
        /// rebates too once the order has no brand or group left for that id.
        /// </summary>
        public void DeleteLine(VMOrderLine line, bool removeFreeGoodsCPRLine)
        {
            if (removeFreeGoodsCPRLine)
            {
                _removedCrossProducts[line.Product.Product.id] = line;
            }

            // The line leaves OrderLines before the GetBrand and GetGroup lookups below, so those
            // lookups see the order without it.
            VMOrder.OrderLines.Remove(line);
            line.IsDeleted = true;
            line.OrderLine.added_from_pack__v = false;
            _addedByFreeGoodsCPR.Remove(line);

            if (!removeFreeGoodsCPRLine)
            {
                RemoveCrossProductRebates(line.Product.Product.id, ComparisonType.Quantity, -1.0M);
                RemoveCrossProductRebates(line.Product.Product.id, ComparisonType.ListValue, -1.0M);

                // Brand rebates are kept while VMOrder.GetBrand still returns the brand, for
                // example through other lines of that brand.
                if (VMOrder.GetBrand(line.Product.Brand.id) == null)
                {
                    RemoveCrossProductRebates(line.Product.Brand.id, ComparisonType.Quantity, -1.0M);
                    RemoveCrossProductRebates(line.Product.Brand.id, ComparisonType.ListValue, -1.0M);
                }

                foreach (var groupId in line.Product.GroupIds)
                {
                    if (VMOrder.GetGroup(groupId) == null)
                    {
                        RemoveCrossProductRebates(groupId, ComparisonType.Quantity, -1.0M);
                        RemoveCrossProductRebates(groupId, ComparisonType.ListValue, -1.0M);
                    }
                }
            }
            // Kit item lines and kit siblings leave the order together with the line and are
            // marked deleted as well.
            foreach (var item in line.GetKitItemLines())
            {
                VMOrder.OrderLines.Remove(item);
                item.IsDeleted = true;
                _addedByFreeGoodsCPR.Remove(line);
            }
            foreach (var item in line.GetKitItemSiblings())
            {
                VMOrder.OrderLines.Remove(item);
                item.IsDeleted = true;
                _addedByFreeGoodsCPR.Remove(line);
            }

            // The product search hits are refreshed last, once every removal has been made.
            VMOrder.ProductSearch.UpdateHits();
        }

        #region Payment Logic
        /// <summary>
        /// Returns the one payment term the rules share, or an empty string if they name more than
        /// one. For "NET30" and "NET30" it returns "NET30". For "NET30" then "NET60" it returns
        /// empty at the second rule.
        /// </summary>
        private string GetTermStr(HashSet<OrderRule> paymentTerms)
        {
            string term = string.Empty;

            foreach (OrderRule rule in paymentTerms)
            {
                if (rule.payment__v != string.Empty && 
                    !term.Contains(rule.payment__v))
                {
                    if (term.Length > 0)
                    {
                        return string.Empty;
                    }

                    term += rule.payment__v;
                }
            }

            return term;
        }

        private List<PaymentOption> GetPaymentOptions(HashSet<OrderRule> rules)
        {
            List<PaymentOption> options = new List<PaymentOption>();
            List<string> vqlPayments = new List<string>();
            string terms = GetTermStr(rules);
            bool selectableTerms = false;

            // Terms are selectable when any rule lists allowed payments in payment_max__v.
            selectableTerms = rules.Any(x => !string.IsNullOrEmpty(x.payment_max__v));

            // Payments are collected when they are selectable or when the rules give no single
            // term, whether they name none or conflicting ones.
            if (selectableTerms || string.IsNullOrEmpty(terms))
            {
                foreach (OrderRule rule in rules)
                {
                    if (!string.IsNullOrEmpty(rule.payment_max__v))
                    {
                        // payment_max__v is a semicolon-separated list. Entries are trimmed, and
                        // empty or repeated ones are skipped.
                        foreach (string payment in rule.payment_max__v.Split(';'))
                        {
                            string trimmedPayment = payment.Trim();
                            if (!string.IsNullOrEmpty(trimmedPayment) && 
                                !vqlPayments.Contains(trimmedPayment))
                            {
                                vqlPayments.Add(trimmedPayment);
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(rule.payment__v) && !vqlPayments.Contains(rule.payment__v))
                    {
                        // A rule's own term goes to the front of the list. A rule with
                        // payment_max__v "X; Y" and payment__v "Z" gives [Z, X, Y].
                        if (vqlPayments.Count > 0)
                        {
                            vqlPayments.Insert(0, rule.payment__v);
                        }
                        else
                        {
                            vqlPayments.Add(rule.payment__v);
                        }
                    }
                }
            }

            // For selectable terms the list is "None" followed only by the collected payments, and
            // the configured payment values are not used.
            if (vqlPayments.Count > 0 & selectableTerms)
            {
                options.Add(new PaymentOption(string.Empty, MessageManager.StringNone));

                foreach (string vqlPayment in vqlPayments)
                {
                    options.Add(new PaymentOption(vqlPayment, vqlPayment));
                }

                return options;
            }

            // The configured payment values are copied, so the inserts below do not change
            // VMOrder.TortenexPaymentValues.
            if (VMOrder.TortenexPaymentValues.Count > 0)
            {
                options = new List<PaymentOption>(VMOrder.TortenexPaymentValues);
            }
            else
            {
                // With no configured values and nothing collected, the configured list itself,
                // which is empty, is returned instead of a copy.
                if (vqlPayments.Count == 0)
                {
                    return VMOrder.TortenexPaymentValues;
                }
                options.Add(new PaymentOption(string.Empty, MessageManager.StringNone));
            }


            // A single shared term missing from the options goes straight after the first entry,
            // or is appended if that entry is the only one.
            if (!string.IsNullOrEmpty(terms) && options.FirstOrDefault(x => x.Name == terms) == null)
            {
                if (options.Count > 1)
                {
                    options.Insert(1, new PaymentOption(terms, terms));
                }
                else
                {
                    options.Add(new PaymentOption(terms, terms));
                }
            }
            else
            {
                // Inserting at index 1 while walking backwards keeps the collected payments in
                // their own order after the first option. [A, B] gives None, A, B.
                for (int i = vqlPayments.Count - 1; i >= 0; i--)
                {
                    if (options.Count > 1)
                    {
                        options.Insert(1, new PaymentOption(vqlPayments[i], vqlPayments[i]));
                    }
                    else
                    {
                        options.Add(new PaymentOption(vqlPayments[i], vqlPayments[i]));
                    }
                }
            }



            return options;
        }
        #endregion

        #region Debug Output
        /// <summary>
        /// The verbose form puts engine settings and the rule explanation before the order
        /// explanation.
        /// </summary>
        public string Explain(bool verbose)
        {
            var sb = new StringBuilder();

            if (verbose)
            {
                sb.AppendLine(GetEngineSettings());
                sb.AppendLine(VMOrder.Rules.Explain());
            }

            sb.AppendLine(VMOrder.Explain(verbose));
            return sb.ToString();
        }

        private string GetEngineSettings()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Engine Settings:");
            sb.Append("\tenable_simple_rebate_addition__v=").AppendLine(_isSimpleRebateAddition.ToString());
            sb.Append("\tdisable_rebate_mixing__v=").AppendLine(_isDisableRebateMixing.ToString());
            sb.Append("\tdisable_order_line_total_round__v=").AppendLine(_roundOnTotalPrice.ToString());
            // The scales use invariant culture, so the output does not change with the device
            // locale.
            sb.Append("\tCurrency Rounding Scale=").AppendLine(_currencyRoundingScale.ToString(CultureInfo.InvariantCulture));
            sb.Append("\tPercent Rounding Scale=").AppendLine(_percentRoundingScale.ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }
        #endregion

        #region Delivery Order Calculations

        #region Memory-order calcs for ShowOriginalOral

        /// <summary>
        /// Works out each line into the given MOrder and sums the totals only after every line has
        /// been calculated.
        /// </summary>
        internal void CalculateMemoryDeliveryOrder(MOrder deliveryOrder)
        {
            foreach (var line in VMOrder.SafeOrderLines)
            {
                MemoryCalculateDeliveryOrderLine(line, deliveryOrder);
            }
            SumMemoryTotal(deliveryOrder);
        }

        #endregion

        /// <summary>
        /// Lines are calculated and totalled first, so the split rules run on current amounts. New
        /// split mode runs delivery discount rules only when they are enabled and no delivery save
        /// is in progress, and always sets warnings. Old mode sets warnings only for a delivery
        /// order.
        /// </summary>
        internal void CalculateDeliveryOrder()
        {
            foreach (var line in VMOrder.SafeOrderLines)
            {
                CalculateDeliveryOrderLine(line);
            }

            SumOrderTotal();

            if (MOrder.NewSplitModeEnabled())
            {
                RunNewSplitDeliveryRules();

                if (MOrder.AreDeliveryDiscountRulesEnabled() && !VMOrder.InSaveDelivery)
                {
                    RunDeliveryDiscountRules();
                }

                VMOrder.SetWarnings();
            }
            else
            {
                RunOldSplitDeliveryRules();

                if (_order.delivery_order__v)
                {
                    VMOrder.SetWarnings();
                }
            }

            // The line validation runs last, after the split and discount rules, and covers bundle
            // pack lines as well as order lines.
            foreach (var line in VMOrder.SafeOrderLines)
            {
                line.ValidateLineOrderInfo(true);
            }

            foreach (var line in VMOrder.BundlePackLines)
            {
                line.ValidateLineOrderInfo(true);
            }
        }
        #endregion
    }
}
