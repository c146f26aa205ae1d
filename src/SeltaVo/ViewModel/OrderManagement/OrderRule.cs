/*
 * Turns stored pricing rules and subrules into objects the order pricing engine can rank and
 * apply. InitRule reads the order to classify the rule and add weight to Hierarchy and Cluster. It
 * then checks cross-product and chain conditions, loading chain subrules through the data service,
 * and sets Valid only when every check passes. The static comparers order rules best first by
 * Cluster, then Hierarchy, then a rule-type tie break. The BEST_ flags are read from field
 * metadata when the type is first used, and OrderSubRule maps its comparison code to a
 * ComparisonType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.Helper;
using SeltaVo.Repository;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// Wrapper for MPricingRule to support the order managment pricing engine.
    /// </summary>
    public class OrderRule : MPricingRule
    {
        /// <summary>
        /// Each flag is true when the named order_line__v or order__v field can be updated or
        /// created in the current metadata; InitOptions sets them.
        /// </summary>
        internal static bool BEST_PRODUCT_DISCOUNT;
        internal static bool BEST_FREE_GOODS;
        internal static bool BEST_BRAND_DISCOUNT;
        internal static bool BEST_ORDER_DISCOUNT;

        internal OrderProduct Product;
        internal OrderProduct ComparisonProduct;
        internal PricingRuleType RuleType;
        internal ComparisonType ComparisonType;
        internal ComparisonType ProductComparisonType;
        internal bool Applied = false;
        internal bool Valid = false;
        public bool ShowSuggestion { get; private set; }
        /// <summary>
        /// Sum of the weights InitRule adds for a set account, price book and account group;
        /// CompareByCluster ranks a larger value first.
        /// </summary>
        internal int Hierarchy = 0;
        /// <summary>
        /// Flag value built in InitRule from campaign and contract links, with zero replaced by
        /// Standard. It is compared before Hierarchy when ranking.
        /// </summary>
        internal OrderRuleCluster Cluster;
        /// <summary>
        /// Used for quick comparisons to find the "best" rule.
        /// </summary>
        internal const int WEIGHT_CAMPAIGN = 100000;
        internal const int WEIGHT_ORDERTYPE = 10000;
        /// <summary>
        /// InitRule adds WEIGHT_ACCT for an account, WEIGHT_PRICE_BOOK less the price book
        /// priority, and WEIGHT_ACCTGROUP for an account group. ToString also uses
        /// WEIGHT_ACCTGROUP, which is 100, to scale discounts.
        /// </summary>
        internal const int WEIGHT_ACCT = 1000;
        internal const int WEIGHT_PRICE_BOOK = 500;
        internal const int WEIGHT_ACCTGROUP = 100;
        internal const int WEIGHT_ACCTTYPE = 10;

        /// <summary>
        /// Runs before the type is first used, so the BEST_ flags are filled before any rule is
        /// built.
        /// </summary>
        static OrderRule()
        {
            InitOptions();
        }

        /// <summary>
        /// Can be called again to re-read the flags from the current metadata provider.
        /// </summary>
        internal static void InitOptions()
        {
            var metadataProvider = SObject.GetMetadataProvider();
            BEST_PRODUCT_DISCOUNT = metadataProvider.IsFieldUpdateOrCreatable("order_line__v", "line_best_price_rule__v");
            BEST_FREE_GOODS = metadataProvider.IsFieldUpdateOrCreatable("order_line__v", "free_good_best_price_rule__v");
            BEST_BRAND_DISCOUNT = metadataProvider.IsFieldUpdateOrCreatable("order_line__v", "brand_best_price_rule__v");
            BEST_ORDER_DISCOUNT = metadataProvider.IsFieldUpdateOrCreatable("order__v", "best_discount_rule__v");
        }

        public override void Cleanup()
        {
            base.Cleanup();
            if (ComparisonProduct != null) ComparisonProduct.Cleanup();
        }

        /// <summary>
        /// Builds a one-line description: the id, then in parentheses the description or name,
        /// type, comparison, a cluster above Standard, product, quantity bounds, discounts, free
        /// goods and suggestion details.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(id);

            sb.Append("(");
            if (!string.IsNullOrEmpty(rule_description__v))
            {
                sb.Append(rule_description__v);
            }
            else
            {
                sb.Append("Name: ").Append(name__v);
            }
            sb.Append(" (").Append(RuleType).Append(")");
            sb.Append(" (").Append(ComparisonType).Append(")");

            if (Cluster > OrderRuleCluster.Standard)
            {
                sb.Append("(").Append(Cluster).Append(")");
            }

            if (Product != null)
            {
                sb.Append(" (").Append(Product).Append(")");
            }
            sb.Append(" Min=").Append(quantity_min__v);
            if (quantity_max__v != null)
            {
                sb.Append(" Max=").Append(quantity_max__v);
            }
            if (discount_override__v != null)
            {
                // Scales by WEIGHT_ACCTGROUP, which is 100, so a discount_override__v of 0.15
                // prints as 15.
                sb.Append(" Discount=").Append(discount_override__v.Value * WEIGHT_ACCTGROUP);
            }
            // A maximum of 1 or more is left out; 1 is also the default that InitRule gives
            // DiscountOverrideMax.
            if (discount_override_max__v != null && discount_override_max__v < 1)
            {
                sb.Append(" Discount Override Max=").Append(discount_override_max__v * WEIGHT_ACCTGROUP);
            }

            if (free_goods_max__v != null)
            {
                sb.Append(" Max Free Goods=").Append(free_goods_max__v.Value);
            }
            if (suggestion_threshold__v != null)
            {
                sb.Append(" SuggestionThreshold=").Append(suggestion_threshold__v.Value);
            }
            if (!string.IsNullOrEmpty(suggestion_text__v))
            {
                sb.Append(" Suggestion=").Append(suggestion_text__v);
            }
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Prepares the rule against one order and sets Valid only if every check passes; each
        /// early return leaves Valid false. Hierarchy and Cluster are added to, not reset.
        /// </summary>
        internal void InitRule(VMOrder order)
        {
            var type = MetadataProvider.GetObjectTypeById(object_type__v, "pricing_rule__v");
            // The object type's ApiName must match a PricingRuleType member name exactly, because
            // Enum.TryParse is case-sensitive here. An unknown type leaves the rule invalid.
            if (type == null || !Enum.TryParse(type.ApiName, out RuleType))
                return;

            // An unrecognised comparison code leaves ComparisonType unchanged. The rule-level
            // quantity code is product_quantity__v, while OrderSubRule maps quantity__v.
            if (comparison_type__v == "product_quantity__v")
            {
                ComparisonType = ComparisonType.Quantity;
            }
            else if (comparison_type__v == "list_value__v")
            {
                ComparisonType = ComparisonType.ListValue;
            }
            else if (comparison_type__v == "net_value__v")
            {
                ComparisonType = ComparisonType.NetValue;
            }

            if (!String.IsNullOrEmpty(product_comparison_type__v))
            {
                if (product_comparison_type__v == "product_quantity__v")
                {
                    ProductComparisonType = ComparisonType.Quantity;
                }
                else if (product_comparison_type__v == "list_value__v")
                {
                    ProductComparisonType = ComparisonType.ListValue;
                }
                else if (product_comparison_type__v == "net_value__v")
                {
                    ProductComparisonType = ComparisonType.NetValue;
                }
            }

            // Unset limits become 0 for the minimum net price and 1 for the maximum discount
            // override.
            NetPriceMin = net_price_min__v ?? 0;
            DiscountOverrideMax = discount_override_max__v ?? 1;

            // Unset relationship fields may be null or empty, so only a set value adds the weight.
            if (!string.IsNullOrEmpty(account__v))
            {
                Hierarchy += OrderRule.WEIGHT_ACCT;
            }

            if (!string.IsNullOrEmpty(price_book__v))
            {
                // A price book missing from the order's active price books, or one with no
                // priority, counts as priority 300. Lower priority numbers give more weight:
                // priority 300 adds 500 - 300 = 200 and priority 50 adds 450. An account rule with
                // that second price book therefore reaches 1000 + 450 = 1450.
                var priority = 300;
                var accountPartner = order.ActivePriceBooks.FirstOrDefault(x => x.name__v == price_book__v);
                if (accountPartner != null)
                {
                    if (accountPartner.priority__v != null) priority = accountPartner.priority__v.Value;
                }
                Hierarchy += OrderRule.WEIGHT_PRICE_BOOK - priority;
            }

            if (!string.IsNullOrEmpty(account_group__v))
            {
                Hierarchy += OrderRule.WEIGHT_ACCTGROUP;
            }

            // Campaign and contract are flags, so a rule with both gets Campaign | Contract.
            if (!string.IsNullOrEmpty(order_campaign__v))
            {
                Cluster |= OrderRuleCluster.Campaign;
            }

            if (!string.IsNullOrEmpty(contract__v))
            {
                Cluster |= OrderRuleCluster.Contract;
            }

            if (Cluster == 0)
            {
                // An unset cluster is zero, which sorts at the bottom.
                // Promote it to standard so it sorts correctly
                Cluster = OrderRuleCluster.Standard;
            }

            if (cross_product_rule__v)
            {
                // Gathers product ids from the catalog, brand products and group products. A rule
                // with no product__v passes this check.
                var orderProductIDs = new HashSet<string>();
                orderProductIDs.UnionWith(order.OrderCatalog.Select(x => x.Product.id));
                orderProductIDs.UnionWith(order.BrandProducts.Select(x => x.id));
                orderProductIDs.UnionWith(order.GroupProducts.Select(x => x.Product.id));
                if (!string.IsNullOrEmpty(product__v) && orderProductIDs.All(x => x != product__v))
                {
                    // If the product__v specified in this pricing rule is not found
                    // in any of the products on the order, we disallow this rule
                    // from operating
                    return;
                }
            }

            if (chain_rule__v)
            {
                // A chain rule with no operator stays invalid.
                if (string.IsNullOrEmpty(chain_rule_operator__v))
                    return;

                // Loads every pricing_subrule__v row whose pricing_rule__v is this rule's id, as
                // OrderSubRule objects.
                var dataService = DataServiceFactory.GetInstance();
                // Here, we exclude subrules not applicable to this order
                dataService.ObjectName = "pricing_subrule__v";
                dataService.ResultType = typeof(OrderSubRule);
                dataService.SelectFields = new HashSet<string> { "id", "name__v", "object_type__v", "local_currency__sys" };
                // add all our C# property names
                var props = typeof(MSubPricingRule).GetTypeInfo().DeclaredProperties;
                foreach (var item in props)
                {
                    dataService.SelectFields.Add(item.Name);
                }
                dataService.WhereClause = "pricing_rule__v = ?";
                dataService.SetBindVariables(new List<object>() { id });
                dataService.Execute(true);
                // Cleared so the loaded subrules replace any left from an earlier call.
                SubRules.Clear();
                foreach (var sObject in dataService.GetSObjects())
                {
                    var sub = sObject as OrderSubRule;
                    bool found = order.OrderCatalog.Any(x => x.Product.id == sub.product__v);
                    bool ignore = string.IsNullOrEmpty(sub.product__v);
                    // This rule is generic to a brand product code/SKU
                    bool brandMatched = order.BrandProducts.Any(x => x.id == sub.product__v);
                    // This rule is generic to a group
                    bool groupMatched = order.GroupProducts.Any(x => x.Product.id == sub.product__v);

                    bool imFieldExistOnOrder = false;

                    // An ImField subrule counts as present only when the order has inventory
                    // monitoring data and the named field exists on inventory_monitoring_line__v.
                    // Other comparison types skip this check.
                    if (sub.SubComparisonType == ComparisonType.ImField)
                    {
                        if (order.InvMonForPricingRules != null)
                        {
                            var imFieldDef = MetadataProvider.GetFieldDefn("inventory_monitoring_line__v", sub.inventory_monitoring_line_field__v, true);
                            if (imFieldDef != null)
                                imFieldExistOnOrder = true;
                        }
                    }
                    else
                        imFieldExistOnOrder = true;

                    // ImField subrules need their product in the order catalog; other subrules
                    // also pass on a brand or group product match or on an empty product. A
                    // failing subrule is skipped unless the operator is and__v. In that case one
                    // failure clears all subrules and ends the loop, which leaves the rule
                    // invalid.
                    if (!(((sub.SubComparisonType == ComparisonType.ImField) ? found : (brandMatched || groupMatched || found || ignore)) && imFieldExistOnOrder))
                    {
                        if (chain_rule_operator__v != "and__v")
                        {
                            continue;
                        }
                        SubRules.Clear();
                        break;
                    }
                    if (sub != null) SubRules.Add(sub);
                }
                // Reached when no subrule was kept, whatever the operator.
                if (SubRules.Count == 0)
                    return;
            }

            Valid = true;
        }

        /// <summary>
        /// Only delivery_period__v rules are limited. Both bounds are inclusive and a null bound is
        /// open: with only a start date set, any dt on or after it passes.
        /// </summary>
        public bool IsDeliveryWindowSatified(DateTime dt)
        {
            if (RuleType != PricingRuleType.delivery_period__v)
                return true;

            if (((delivery_start_date__v != null && dt >= delivery_start_date__v.Value) || delivery_start_date__v == null) &&
               ((delivery_end_date__v != null && dt <= delivery_end_date__v.Value) || delivery_end_date__v == null))
            {
                return true;
            }
            return false;
        }

        private List<OrderSubRule> _subRules = new List<OrderSubRule>();

        public List<OrderSubRule> SubRules
        {
            get { return _subRules; }
        }

        #region comparers

        /// <summary>
        /// Sorts best first: higher Cluster, then higher Hierarchy. When both rules have a price
        /// book, ties break on the lower RuleType value and then a per-type rule. Otherwise the
        /// higher quantity_min__v comes first.
        /// </summary>
        internal static int CompareByCluster(OrderRule rule1, OrderRule rule2)
        {
            var ret = rule2.Cluster.CompareTo(rule1.Cluster);
            if (ret == 0) ret = rule2.Hierarchy.CompareTo(rule1.Hierarchy);

            if (ret == 0)
            {
                if ((!string.IsNullOrEmpty(rule1.price_book__v)) && (!string.IsNullOrEmpty(rule2.price_book__v)))
                {
                    if (rule1.RuleType != rule2.RuleType)
                    {
                        ret = ((int)rule1.RuleType).CompareTo((int)rule2.RuleType);
                    }
                    else
                    {
                        switch (rule1.RuleType)
                        {
                            case PricingRuleType.list_price_rule__v:
                                {
                                    // The lower list price ranks first.
                                    ret = rule1.list_price__v.CompareTo(rule2.list_price__v);
                                    break;
                                }
                            case PricingRuleType.free_goods_percentage_rule__v:
                                {
                                    ret = CompareByMostPercentFreeGoods(rule1, rule2); 
                                    break;
                                }
                            case PricingRuleType.free_goods_rule__v:
                                {
                                    ret = CompareByMostFreeGoods(rule1, rule2);
                                    break;
                                }
                            case PricingRuleType.discount_rule__v:
                            case PricingRuleType.brand_level_rule__v:
                            case PricingRuleType.product_group_level_rule__v:
                            case PricingRuleType.delivery_discount_rule__v:
                                {
                                    ret = CompareByBestDiscount(rule1, rule2); 
                                    break;
                                }
                            case PricingRuleType.limit_rule__v:
                                {
                                    // Lower minimum first, then lower maximum; a rule with a
                                    // maximum ranks ahead of one without.
                                    ret = rule1.quantity_min__v.CompareTo(rule2.quantity_min__v);
                                    if (ret == 0)
                                    {
                                        if (rule1.quantity_max__v != null && rule2.quantity_max__v != null)
                                        {
                                            ret = rule1.quantity_max__v.Value.CompareTo(rule2.quantity_max__v.Value);
                                        }
                                        else if (rule1.quantity_max__v != null)
                                        {
                                            ret = -1;
                                        }
                                        else if (rule2.quantity_max__v != null)
                                        {
                                            ret = 1;
                                        }
                                    }
                                    break;
                                }
                            // These types never break the tie.
                            case PricingRuleType.payment_terms_rule__v:
                            case PricingRuleType.delivery_period__v:
                                {
                                    ret = 0;
                                    break;
                                }
                            default:
                                {
                                    // Other types rank the higher quantity_min__v first.
                                    ret = rule2.quantity_min__v.CompareTo(rule1.quantity_min__v);
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    ret = rule2.quantity_min__v.CompareTo(rule1.quantity_min__v);
                }
            }
            return ret;
        }

        /// <summary>
        /// The larger DiscountOverride ranks first, with ties going to the higher Cluster. When
        /// rule1's product is a kit item, only Cluster is compared, whatever rule2's product is.
        /// </summary>
        internal static int CompareByBestDiscount(OrderRule rule1, OrderRule rule2)
        {
            if (rule1.Product != null && rule1.Product.IsKitItem)
            {
                return rule2.Cluster.CompareTo(rule1.Cluster);
            }

            var ret = rule2.DiscountOverride.CompareTo(rule1.DiscountOverride);
            if (ret == 0) ret = rule2.Cluster.CompareTo(rule1.Cluster);
            return ret;
        }

        internal static int CompareByMostFreeGoods(OrderRule rule1, OrderRule rule2)
        {
            if (rule1.Product != null && rule1.Product.IsKitItem)
            {
                return rule2.Cluster.CompareTo(rule1.Cluster);
            }

            // Both rules need free_goods__v set, because reading Value on a null throws
            // InvalidOperationException. The larger count ranks first.
            var ret = rule2.free_goods__v.Value.CompareTo(rule1.free_goods__v.Value);
            if (ret == 0) ret = rule2.Cluster.CompareTo(rule1.Cluster);
            return ret;
        }

        internal static int CompareByMostPercentFreeGoods(OrderRule rule1, OrderRule rule2)
        {
            if (rule1.Product != null && rule1.Product.IsKitItem)
            {
                return rule2.Cluster.CompareTo(rule1.Cluster);
            }

            // Same order as CompareByMostFreeGoods but on free_goods_percentage__v, which must
            // also be set on both rules.
            var ret = rule2.free_goods_percentage__v.Value.CompareTo(rule1.free_goods_percentage__v.Value);
            if (ret == 0) ret = rule2.Cluster.CompareTo(rule1.Cluster);
            return ret;
        }
        #endregion //comparers

        /// <summary>
        /// Cross-product and chain rules, and rules without suggestion text, never show a
        /// suggestion. Otherwise it shows once value reaches the threshold: with threshold 10,
        /// values 10 and 12 show but 9 does not. A null threshold never shows.
        /// </summary>
        internal void SetShowSuggestion(decimal value)
        {
            if (cross_product_rule__v || chain_rule__v || string.IsNullOrEmpty(suggestion_text__v))
            {
                ShowSuggestion = false;
                return;
            }
            ShowSuggestion = (suggestion_threshold__v != null && value >= suggestion_threshold__v.Value);
        }

        /// <summary>
        /// Falls back to the rule name when there is no suggestion text.
        /// </summary>
        public string GetDeliveryWindowErrorMessage()
        {
            if (!string.IsNullOrEmpty(suggestion_text__v))
            {
                return suggestion_text__v;
            }
            return name__v;
        }
    }

    /// <summary>
    /// Wrapper for MSubPricingRule to support the order managment pricing engine.
    /// </summary>
    public class OrderSubRule : MSubPricingRule
    {
        internal OrderProduct Product;

        /// <summary>
        /// Maps the stored comparison code; an unrecognised or null code gives ComparisonType.None.
        /// </summary>
        public ComparisonType SubComparisonType
        {
            get
            {
                switch (comparison_type__v)
                {
                    case "quantity__v":
                        return ComparisonType.Quantity;
                    case "list_value__v":
                        return ComparisonType.ListValue;
                    case "net_value__v":
                        return ComparisonType.NetValue;
                    case "sku_count__v":
                        return ComparisonType.SKU;
                    case "inventory_monitoring_value__v":
                        return ComparisonType.ImField;
                    default:
                        return ComparisonType.None;
                }
            }
        }
    }

}
