/*
 * Works out delivery-date discounts for every order line and rolls the results up to line,
 * delivery date and order totals. The three rule fetches run once, after each line's old delivery
 * rules are cleared and its brand and group ids are gathered. Each non-bundle line then prices one
 * discount detail per delivery date by index, mixing product, brand and group discounts and
 * applying the configured rounding. Those details are summed into quantity-weighted line fields,
 * then into per-date totals across lines, and finally into the order header. The shared inputs are
 * VMOrder, the rounding scales and the _isSimpleRebateAddition and _roundOnTotalPrice flags.
 */
using CommunityToolkit.Mvvm.Messaging;
using Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderDiscounts;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.ViewModel.OrderManagement.Pricing;
using Tortenex.CrmDesktop.Services;
using Tortenex.VExtensions;
using Tortenex.VObjectMetadataAPI;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        /// <summary>
        /// Expects each line's SplitDeliveryDiscountDetails, SplitPaidQuantity and SpiltNeAmount to
        /// be indexed by the same position as VMOrder.DeliveryDates, because all three passes pair
        /// entries by that index.
        /// </summary>
        internal void RunDeliveryDiscountRules()
        {
            // With no delivery dates the method returns at once and changes nothing, so line and
            // order delivery fields keep whatever values they already had.
            if (VMOrder.DeliveryDates.Count == 0) return;
            HashSet<string> brandIds = new HashSet<string>();
            HashSet<string> groupIds = new HashSet<string>();
            foreach (var orderLine in VMOrder.SafeOrderLines)
            {
                // Old delivery rules are dropped before the fetch calls below, so rules that no
                // longer match cannot carry over into this run.
                orderLine.ClearDeliveryDiscountRules();

                // The sets remove duplicates, so a brand or group shared by several lines is
                // passed to its fetch only once.
                brandIds.Add(orderLine.Product.Brand.id);
                groupIds.UnionWith(orderLine.Product.GroupIds);
            }
            // The three fetches must run after the clearing loop and before the Set calls in the
            // next loop, which apply the matched rules to each detail.
            GetProductDeliveryDiscountRules();
            GetBrandDeliveryDiscountRules(brandIds);
            GetGroupDeliveryDiscountRules(groupIds);

            foreach (var orderLine in VMOrder.SafeOrderLines)
            {
                // Bundle packs get no delivery detail pricing here and are skipped again when the
                // per-date totals are built.
                if (orderLine.IsBundlePack) continue;
                // Index i ties detail i, SplitPaidQuantity key i and delivery date i together.
                for (int i = 0; i < VMOrder.DeliveryDates.Count; i++)
                {
                    if (orderLine.SplitDeliveryDiscountDetails.Count <= i)
                    {
                        //because of bug in pricing rules for delivery
                        continue;
                    }
                    var dd = orderLine.SplitDeliveryDiscountDetails[i];
                    // A detail with neither rules nor discounts is wiped and skipped, so no
                    // amounts are computed for it.
                    if (!dd.HasRules() && !dd.HasDiscounts())
                    {
                        dd.ClearAllDiscountFields();
                        continue;
                    }

                    long deliveryQuantity = 0;
                    // A delivery date with no paid-quantity entry gets quantity 0 rather than
                    // null, so it still counts as having a quantity in the line totals below.
                    if (orderLine.SplitPaidQuantity.TryGetValue(i, out deliveryQuantity))
                    {
                        dd.DeliveryQuantity = (int)deliveryQuantity;
                    }
                    else
                    {
                        dd.DeliveryQuantity = 0;
                    }

                    //first lets apply the matched rules to this delivery date detail
                    SetProductDeliveryDiscounts(dd);
                    SetBrandDeliveryDiscounts(dd);
                    SetGroupDeliveryDiscounts(dd);

                    //now lets create a text string of every rule that has been "applied"
                    StringBuilder appliedRulesStringBuilder = new StringBuilder();
                    // Descriptions are appended in the order product, brand, group, and AppendMsg
                    // combines them into the single AppliedRules text.
                    foreach (var orderRule in dd.ProductDiscountRules)
                    {
                        AppendMsg(appliedRulesStringBuilder, orderRule.rule_description__v);
                    }
                    foreach (var orderRule in dd.BrandDiscountRules)
                    {
                        AppendMsg(appliedRulesStringBuilder, orderRule.rule_description__v);
                    }
                    foreach (var orderRule in dd.GroupDiscountRules)
                    {
                        AppendMsg(appliedRulesStringBuilder, orderRule.rule_description__v);
                    }
                    // AppliedRules is set before the no-discount check, so matched rules are still
                    // listed even when they produce no discount.
                    dd.AppliedRules = appliedRulesStringBuilder.ToString();

                    //if there are no discounts lets clear all the discounts and return
                    if (dd.ProductDiscount == null
                            && dd.BrandDiscount == null
                            && dd.GroupDiscount == null)
                    {
                        dd.ClearDiscounts();
                        continue;
                    }

                    // The product discount is the base rate, and brand and group discounts are
                    // then added on top of it in one of two ways.
                    decimal deliveryDetailTotalDiscount = dd.ProductDiscount ?? 0;
                    MetadataProvider.GetFieldDefn("order_line__v", "total_delivery_discount__v", true);
                    if (_isSimpleRebateAddition)
                    {
                        // Simple addition just sums the rates: product 0.10, brand 0.20 and group
                        // 0.05 give 0.35.
                        deliveryDetailTotalDiscount += dd.BrandDiscount ?? 0;
                        deliveryDetailTotalDiscount += dd.GroupDiscount ?? 0;
                    }
                    else
                    {
                        // Here each further rate applies only to the share not yet discounted:
                        // 0.10 plus 0.90 × 0.20 gives 0.28, then 0.28 plus 0.72 × 0.05 gives
                        // 0.316.
                        deliveryDetailTotalDiscount += (1 - deliveryDetailTotalDiscount) * (dd.BrandDiscount ?? 0);
                        deliveryDetailTotalDiscount += (1 - deliveryDetailTotalDiscount) * (dd.GroupDiscount ?? 0);
                    }
                    // The cap keeps the multiplier from going negative: simple addition of 0.6 and
                    // 0.5 gives 1.1, which is capped to 1, so the net amount becomes zero.
                    if (deliveryDetailTotalDiscount > 1) deliveryDetailTotalDiscount = 1;//discounts greater than 1 are possible
                    var multiplier = 1 - deliveryDetailTotalDiscount;
                    // List amount is quantity times the line's rule list price, taken before any
                    // rounding.
                    dd.ListAmount = dd.DeliveryQuantity * orderLine.OrderLine.list_price_rule__v;
                    if (_roundOnTotalPrice)
                    {
                        // Rounding the total first, with list price 9.99, quantity 3, multiplier
                        // 0.7 and scale 2: 29.97 × 0.7 = 20.979, which rounds to 20.98, and 20.98
                        // / 3 gives a net price of 6.99.
                        dd.NetAmount = Math.Round((decimal)(dd.ListAmount * multiplier), _currencyRoundingScale, MidpointRounding.AwayFromZero);
                        // A zero quantity gives a null net price, which avoids dividing by zero.
                        dd.NetPrice = dd.DeliveryQuantity == 0
                            ? null
                            // Round here to precision, but we may want to change this later.
                            // This makes our net prices consistent across the product.
                            : Math.Round((decimal)dd.NetAmount / (decimal)dd.DeliveryQuantity!, _currencyRoundingScale, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // Rounding the unit price first with the same numbers: 9.99 × 0.7 = 6.993,
                        // which rounds to 6.99, so the net amount is 6.99 × 3 = 20.97, one cent
                        // below the total-first result.
                        dd.NetAmount = Math.Round(orderLine.OrderLine.list_price_rule__v * multiplier, _currencyRoundingScale, MidpointRounding.AwayFromZero) * dd.DeliveryQuantity;
                        dd.NetPrice = Math.Round(orderLine.OrderLine.list_price_rule__v * multiplier, _currencyRoundingScale, MidpointRounding.AwayFromZero);
                    }
                    // The discount amount is list minus net, rounded to the percent scale.
                    // TotalDiscount stores the capped combined rate.
                    dd.DiscountAmount = Math.Round((decimal)(dd.ListAmount - dd.NetAmount), _percentRoundingScale, MidpointRounding.AwayFromZero);
                    dd.TotalDiscount = Math.Round(deliveryDetailTotalDiscount, _percentRoundingScale, MidpointRounding.AwayFromZero);
                }

                //now if all the delivery details are still zero lets clear all the values out of the order line
                int? totalDeliveryQuantityApplied = null;
                foreach (var dd in orderLine.SplitDeliveryDiscountDetails)
                {
                    if (dd.DeliveryQuantity != null)
                    {
                        totalDeliveryQuantityApplied = totalDeliveryQuantityApplied != null ? totalDeliveryQuantityApplied + dd.DeliveryQuantity : dd.DeliveryQuantity;
                    }
                }
                // Null or zero quantity means nothing was priced for delivery, so every delivery
                // field on the line is reset and the line's own net amount and discount are not
                // combined in.
                if (totalDeliveryQuantityApplied == null || totalDeliveryQuantityApplied == 0)
                {
                    orderLine.OrderLine.delivery_discounted_quantity__v = null;
                    orderLine.OrderLine.delivery_line_discount__v = null;
                    orderLine.OrderLine.delivery_line_discount_rule__v = null;
                    orderLine.OrderLine.delivery_brand_discount__v = null;
                    orderLine.OrderLine.delivery_brand_discount_rule__v = null;
                    orderLine.OrderLine.delivery_group_discount__v = null;
                    orderLine.OrderLine.delivery_group_discount_rule__v = null;
                    orderLine.OrderLine.total_delivery_discount__v = null;
                    orderLine.OrderLine.delivery_net_price__v = null;
                    orderLine.OrderLine.delivery_list_amount__v = null;
                    orderLine.OrderLine.delivery_net_amount__v = null;
                    orderLine.OrderLine.delivery_discount_value__v = null;
                    orderLine.OrderLine.delivery_pricing_rules__v = null;
                    orderLine.OrderLine.combined_discount__v = null;
                    orderLine.OrderLine.combined_net_amount__v = null;
                    continue;
                }
                // Past this point the total quantity is known to be non-zero, so the divisions
                // below are safe.
                orderLine.OrderLine.delivery_discounted_quantity__v = totalDeliveryQuantityApplied;

                // The accumulators start as null, so a rate that no detail carries stays null and
                // clears its line field instead of becoming zero.
                decimal? totalProductDiscount=null;
                decimal? totalProductDiscountRule=null;
                decimal? totalBrandDiscount=null;
                decimal? totalBrandDiscountRule=null;
                decimal? totalGroupDiscount=null;
                decimal? totalGroupDiscountRule=null;
                decimal? totalListAmount = null;
                decimal? totalNetAmount = null;

                foreach (var dd in orderLine.SplitDeliveryDiscountDetails)
                {

                    // The pattern both skips details without a quantity and binds the quantity as
                    // a plain int used as the weight.
                    if (dd.DeliveryQuantity is not { } deliveryQuantity) continue;
                    if (dd.ProductDiscount != null)
                    {
                        // Each rate is weighted by its detail's quantity. For example, 0.10 on 4
                        // units and 0.20 on 6 units add up to 0.4 + 1.2 = 1.6.
                        totalProductDiscount = totalProductDiscount != null ? totalProductDiscount + (dd.ProductDiscount * deliveryQuantity): (dd.ProductDiscount * deliveryQuantity);
                    }
                    if (dd.ProductDiscountRule != null)
                    {
                        totalProductDiscountRule = totalProductDiscountRule != null ? totalProductDiscountRule + (dd.ProductDiscountRule * deliveryQuantity) : (dd.ProductDiscountRule * deliveryQuantity);
                    }
                    if (dd.BrandDiscount != null)
                    {
                        totalBrandDiscount = totalBrandDiscount != null ? totalBrandDiscount + (dd.BrandDiscount * deliveryQuantity) : (dd.BrandDiscount * deliveryQuantity);
                    }
                    if (dd.BrandDiscountRule != null)
                    {
                        totalBrandDiscountRule = totalBrandDiscountRule != null ? totalBrandDiscountRule + (dd.BrandDiscountRule * deliveryQuantity) : (dd.BrandDiscountRule * deliveryQuantity);
                    }
                    if (dd.GroupDiscount != null)
                    {
                        totalGroupDiscount = totalGroupDiscount != null ? totalGroupDiscount + (dd.GroupDiscount * deliveryQuantity) : (dd.GroupDiscount * deliveryQuantity);
                    }
                    if (dd.GroupDiscountRule != null)
                    {
                        totalGroupDiscountRule = totalGroupDiscountRule != null ? totalGroupDiscountRule + (dd.GroupDiscountRule * deliveryQuantity) : (dd.GroupDiscountRule * deliveryQuantity);
                    }
                    if (dd.ListAmount != null)
                    {
                        totalListAmount = totalListAmount != null ? totalListAmount + dd.ListAmount : dd.ListAmount;
                    }
                    if (dd.NetAmount != null)
                    {
                        totalNetAmount = totalNetAmount != null ? totalNetAmount + dd.NetAmount : dd.NetAmount;
                    }
                }

                // Dividing by the total quantity gives the weighted average: 1.6 / 10 = 0.16.
                // Details with a quantity but a null rate still count in the divisor, so in effect
                // they add a rate of zero.
                orderLine.OrderLine.delivery_line_discount__v = totalProductDiscount == null ? null : Math.Round((decimal)totalProductDiscount / (int)totalDeliveryQuantityApplied, _percentRoundingScale, MidpointRounding.AwayFromZero);
                orderLine.OrderLine.delivery_line_discount_rule__v = totalProductDiscountRule == null ? null : Math.Round((decimal)totalProductDiscountRule / (int)totalDeliveryQuantityApplied, _percentRoundingScale, MidpointRounding.AwayFromZero);
                orderLine.OrderLine.delivery_brand_discount__v = totalBrandDiscount == null ? null : Math.Round((decimal)totalBrandDiscount / (int)totalDeliveryQuantityApplied, _percentRoundingScale, MidpointRounding.AwayFromZero);
                orderLine.OrderLine.delivery_brand_discount_rule__v = totalBrandDiscountRule == null ? null : Math.Round((decimal)totalBrandDiscountRule / (int)totalDeliveryQuantityApplied, _percentRoundingScale, MidpointRounding.AwayFromZero);
                orderLine.OrderLine.delivery_group_discount__v = totalGroupDiscount == null ? null : Math.Round((decimal)totalGroupDiscount / (int)totalDeliveryQuantityApplied, _percentRoundingScale, MidpointRounding.AwayFromZero);
                orderLine.OrderLine.delivery_group_discount_rule__v = totalGroupDiscountRule == null ? null : Math.Round((decimal)totalGroupDiscountRule / (int)totalDeliveryQuantityApplied, _percentRoundingScale, MidpointRounding.AwayFromZero);
                // List and net amounts are summed as they are and rounded to the currency scale
                // only once, after the sum.
                orderLine.OrderLine.delivery_list_amount__v = totalListAmount == null ? null : Math.Round((decimal)totalListAmount, _currencyRoundingScale, MidpointRounding.AwayFromZero);
                orderLine.OrderLine.delivery_net_amount__v = totalNetAmount == null ? null : Math.Round((decimal)totalNetAmount, _currencyRoundingScale, MidpointRounding.AwayFromZero);
                // The line's delivery net price is the average net amount per delivered unit
                // across all dates.
                orderLine.OrderLine.delivery_net_price__v = totalNetAmount == null ? null : Math.Round((decimal)totalNetAmount / (int)totalDeliveryQuantityApplied, _currencyRoundingScale, MidpointRounding.AwayFromZero);

                // The discount value is worked out from the rounded list and net amounts. For
                // example, list 100 and net 84 give a value of 16 and a total delivery discount of
                // 0.16.
                orderLine.OrderLine.delivery_discount_value__v = orderLine.OrderLine.delivery_list_amount__v != null && orderLine.OrderLine.delivery_net_amount__v != null ? orderLine.OrderLine.delivery_list_amount__v - orderLine.OrderLine.delivery_net_amount__v : null;
                // A zero list amount leaves the rate null and does not divide.
                orderLine.OrderLine.total_delivery_discount__v = orderLine.OrderLine.delivery_discount_value__v != null && orderLine.OrderLine.delivery_list_amount__v != null && orderLine.OrderLine.delivery_list_amount__v != 0 ? Math.Round((decimal)orderLine.OrderLine.delivery_discount_value__v / (decimal)orderLine.OrderLine.delivery_list_amount__v, _percentRoundingScale, MidpointRounding.AwayFromZero) : null;

                // The combined fields take the delivery figures when they exist and otherwise fall
                // back to the line's ordinary net amount and total discount.
                orderLine.OrderLine.combined_net_amount__v = orderLine.OrderLine.delivery_net_amount__v != null ? orderLine.OrderLine.delivery_net_amount__v : orderLine.OrderLine.net_amount__v;
                orderLine.OrderLine.combined_discount__v = orderLine.OrderLine.total_delivery_discount__v != null ? orderLine.OrderLine.total_delivery_discount__v : orderLine.OrderLine.total_discount__v;

                orderLine.OrderLine.delivery_pricing_rules__v = null;
            }

            // Order-level accumulators. They only ever gather values from delivery dates where at
            // least one line had a delivery quantity.
            int? deliveryDiscountTotalQty = null;
            decimal? deliveryTotalCombinedNetAmount = null;
            decimal? deliveryTotalListAmount = null;
            decimal? deliveryTotalNetAmount = null;
            for (int i = 0; i < VMOrder.DeliveryDates.Count; i++)
            {
                DeliveryDate dd = VMOrder.DeliveryDates[i];
                // Each delivery date's discount info is cleared first, so a date that no longer
                // has any delivery quantity keeps no old totals.
                dd.ClearDiscountDeliveryInfo();
                int? deliveryQuantity = null;
                decimal? deliveryListAmount = null;
                decimal? deliveryNetAmount = null;
                decimal? combinedDeliveryNetAmount = null;
                foreach (var orderLine in VMOrder.SafeOrderLines)
                {
                    if (orderLine.IsBundlePack) continue;
                    // A line adds to this date only when it has a detail at this index that
                    // carries a quantity. Otherwise its SpiltNeAmount entry for the date goes into
                    // the combined net amount instead.
                    if (orderLine.SplitDeliveryDiscountDetails.Count > i && orderLine.SplitDeliveryDiscountDetails[i] != null && orderLine.SplitDeliveryDiscountDetails[i].DeliveryQuantity != null)
                    {
                        VMDeliveryDiscountDetails orderLineDeliveryDetails = orderLine.SplitDeliveryDiscountDetails[i];
                        if (deliveryQuantity != null)
                        {
                            deliveryQuantity = deliveryQuantity + orderLineDeliveryDetails.DeliveryQuantity;
                        }
                        else
                        {
                            deliveryQuantity = orderLineDeliveryDetails.DeliveryQuantity;
                        }
                        if (orderLineDeliveryDetails.ListAmount != null)
                        {
                            if (deliveryListAmount != null)
                            {
                                deliveryListAmount = deliveryListAmount + orderLineDeliveryDetails.ListAmount;
                            }
                            else
                            {
                                deliveryListAmount = orderLineDeliveryDetails.ListAmount;
                            }
                        }
                        // Both the delivery net total and the combined net total take the detail's
                        // net amount. A detail with a quantity but a null net amount adds to
                        // neither.
                        if (orderLineDeliveryDetails.NetAmount != null)
                        {
                            if (deliveryNetAmount != null)
                            {
                                deliveryNetAmount = deliveryNetAmount + orderLineDeliveryDetails.NetAmount;
                            }
                            else
                            {
                                deliveryNetAmount = orderLineDeliveryDetails.NetAmount;
                            }

                            //use the delivery net amount if it exists otherwise use the line net amount
                            if (combinedDeliveryNetAmount != null)
                            {
                                combinedDeliveryNetAmount = combinedDeliveryNetAmount + orderLineDeliveryDetails.NetAmount;
                            }
                            else
                            {
                                combinedDeliveryNetAmount = orderLineDeliveryDetails.NetAmount;
                            }
                        }
                    }
                    else
                    {
                        //use the delivery net amount if it exists otherwise use the line net amount
                        if (combinedDeliveryNetAmount != null)
                        {
                            // Lines without a priced detail for this date add their split net
                            // amount, so the combined total covers every non-bundle line on the
                            // date.
                            combinedDeliveryNetAmount = combinedDeliveryNetAmount + orderLine.SpiltNeAmount[i];
                        }
                        else
                        {
                            combinedDeliveryNetAmount = orderLine.SpiltNeAmount[i];
                        }
                    }
                }
                //First lets add up all the information to get totals for the order
                if (deliveryQuantity != null)
                {
                    dd.HasDeliveryDiscountsApplied = true;
                    dd.DeliveryDiscountQty = deliveryQuantity;
                    dd.DeliveryDiscountListAmount = deliveryListAmount;
                    dd.DeliveryDiscountNetAmount = deliveryNetAmount;
                    // Value and rate are set only when both amounts exist and the list amount is
                    // non-zero. Otherwise they are left as cleared above.
                    if (dd.DeliveryDiscountNetAmount != null && dd.DeliveryDiscountListAmount != null && dd.DeliveryDiscountListAmount != 0)
                    {
                        dd.DeliveryDiscountValue = Math.Round((decimal)(dd.DeliveryDiscountListAmount - dd.DeliveryDiscountNetAmount), _percentRoundingScale, MidpointRounding.AwayFromZero);
                        dd.DeliveryDiscount = Math.Round((decimal)dd.DeliveryDiscountValue / (decimal)dd.DeliveryDiscountListAmount, _percentRoundingScale, MidpointRounding.AwayFromZero);
                    }
                    dd.DeliveryDiscountCombinedNetAmount = combinedDeliveryNetAmount;
                    if (dd.DeliveryDiscountCombinedNetAmount != null)
                    {
                        // The combined discount is measured against the date's DeliveryListPrice,
                        // and a zero list price gives null instead of dividing by zero.
                        if (dd.DeliveryListPrice != 0)
                        {
                            dd.DeliveryDiscountCombinedTotalDiscount = Math.Round((decimal)(dd.DeliveryListPrice - dd.DeliveryDiscountCombinedNetAmount) / dd.DeliveryListPrice, _percentRoundingScale, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            dd.DeliveryDiscountCombinedTotalDiscount = null;
                        }
                    }


                    //Now lets add up all the info for the whole order
                    if (deliveryDiscountTotalQty != null)
                    {
                        deliveryDiscountTotalQty = deliveryDiscountTotalQty + (int)dd.DeliveryDiscountQty;
                    }
                    else
                    {
                        deliveryDiscountTotalQty = (int)dd.DeliveryDiscountQty;
                    }
                    if (deliveryTotalListAmount != null)
                    {
                        deliveryTotalListAmount = deliveryTotalListAmount + (decimal)dd.DeliveryDiscountListAmount;
                    }
                    else
                    {
                        deliveryTotalListAmount = (decimal)dd.DeliveryDiscountListAmount;
                    }
                    if (deliveryTotalNetAmount != null)
                    {
                        deliveryTotalNetAmount = deliveryTotalNetAmount + (decimal)dd.DeliveryDiscountNetAmount;
                    }
                    else
                    {
                        deliveryTotalNetAmount = (decimal)dd.DeliveryDiscountNetAmount;
                    }
                    if (deliveryTotalCombinedNetAmount != null)
                    {
                        deliveryTotalCombinedNetAmount = deliveryTotalCombinedNetAmount + (decimal)dd.DeliveryDiscountCombinedNetAmount;
                    }
                    else
                    {
                        deliveryTotalCombinedNetAmount = (decimal)dd.DeliveryDiscountCombinedNetAmount;
                    }
                }
            }

            // A non-null quantity total means at least one delivery date contributed, so the order
            // header gets the delivery totals.
            if (deliveryDiscountTotalQty != null)
            {
                VMOrder.Order.delivery_discount_applied__v = true;
                VMOrder.Order.delivery_discounted_quantity__v = deliveryDiscountTotalQty;
                VMOrder.Order.order_delivery_list_amount__v = deliveryTotalListAmount;
                VMOrder.Order.order_delivery_net_amount__v = deliveryTotalNetAmount;
                if (VMOrder.Order.order_delivery_net_amount__v != null && VMOrder.Order.order_delivery_list_amount__v != null && VMOrder.Order.order_delivery_list_amount__v != 0)
                {
                    // The order discount value is the unrounded difference of the summed amounts.
                    // Only the rate is rounded, to the percent scale.
                    VMOrder.Order.order_delivery_discount_value__v = VMOrder.Order.order_delivery_list_amount__v - VMOrder.Order.order_delivery_net_amount__v;
                    VMOrder.Order.order_delivery_discount__v = Math.Round((decimal)VMOrder.Order.order_delivery_discount_value__v / (decimal)VMOrder.Order.order_delivery_list_amount__v, _percentRoundingScale, MidpointRounding.AwayFromZero);
                }
                else
                {
                    VMOrder.Order.order_delivery_discount_value__v = null;
                    VMOrder.Order.order_delivery_discount__v = null;
                }
                VMOrder.Order.order_combined_net_amount__v = deliveryTotalCombinedNetAmount;
                // The combined order discount is taken against the order's full list amount, not
                // the delivery list total. For example, an order list of 200 and a combined net of
                // 170 give 0.15.
                if (VMOrder.Order.order_combined_net_amount__v != null && VMOrder.Order.order_list_amount__v != 0)
                {
                    VMOrder.Order.order_combined_total_discount__v = Math.Round((VMOrder.Order.order_list_amount__v - (decimal)VMOrder.Order.order_combined_net_amount__v) / VMOrder.Order.order_list_amount__v, _percentRoundingScale, MidpointRounding.AwayFromZero);
                }
                else
                {
                    VMOrder.Order.order_combined_total_discount__v = null;
                }
            }
            else
            {
                // No delivery date had any quantity, so every order-level delivery field is reset
                // and the applied flag is set to false.
                VMOrder.Order.delivery_discount_applied__v = false;
                VMOrder.Order.delivery_discounted_quantity__v = null;
                VMOrder.Order.order_delivery_list_amount__v = null;
                VMOrder.Order.order_delivery_net_amount__v = null;
                VMOrder.Order.order_delivery_discount_value__v = null;
                VMOrder.Order.order_delivery_discount__v = null;
                VMOrder.Order.order_combined_net_amount__v = null;
                VMOrder.Order.order_combined_total_discount__v = null;
            }
        }
    }
}
