/*
 * Loads the pricing rules for one order, routes each rule into a list by rule kind and by level
 * (product, brand, group, whole order or delivery), and answers list price, discount, free goods,
 * limit, payment term and delivery window lookups against those lists. Construction either only
 * seeds default order counts (view mode) or rebuilds the order's product catalog from list price
 * rules. InitDiscountRules must run after BuildOrderCatalog, because it derives discount ratios
 * from the list prices and drops cross-product and chain rules for products missing from the
 * catalog. Every rule first passes a contract-line timeframe check, and all routed lists are kept
 * in CompareByCluster order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Repository.OrderManagement;

namespace SeltaVo.ViewModel.OrderManagement {
    /// <summary>
    /// One instance serves one order. The guards in BuildOrderCatalog and InitDiscountRules make
    /// repeat calls on the same instance return without reloading, so rules are refreshed by
    /// building a new instance rather than by calling these methods again.
    /// </summary>
    public class RulesForOrder {
        /// <summary>
        /// Leaves _order, _contractLines and _listPrices unset, so the lookups that read them only
        /// work on an instance made with the other constructor.
        /// </summary>
        public RulesForOrder() { }

        /// <summary>
        /// The order whose rules are loaded; its OrderCatalog, Products, ProductSearch and
        /// CrossProductRebates are read and changed by the methods below.
        /// </summary>
        private VMOrder _order;

        /// <summary>
        /// In view mode only LoadDefaultCounts runs, so _listPrices stays null and the catalog is
        /// not rebuilt; otherwise BuildOrderCatalog fills _listPrices and the catalog, which
        /// InitDiscountRules later needs.
        /// </summary>
        public RulesForOrder(VMOrder vmOrder, bool loadViewMode = false) {
            _order = vmOrder;
            // Contract lines are loaded before either load path because both call
            // HasInvalidContractLineTimeframe; with no contract the field stays null and that
            // check passes every rule.
            _contractLines = _order.OrderContract == MContract.ContractNone ? null :
                              _order.OrderContract.GetChild("contract_lines__vr");
            if (loadViewMode) {
                LoadDefaultCounts();
            } else {
                BuildOrderCatalog();
            }
        }

        /// <summary>
        /// One list price rule per product id, chosen in BuildOrderCatalog. SetUpDiscount reads it
        /// to turn net prices into discount ratios, and a non-null value also marks the catalog as
        /// already built.
        /// </summary>
        private IDictionary<string, OrderRule> _listPrices;
        /// <summary>
        /// Cross-product rules keyed by comparison_product__v, so a lookup by the product being
        /// measured finds the rules that reward other products. Null until InitDiscountRules runs;
        /// being non-null is that method's "already initialized" signal.
        /// </summary>
        internal IDictionary<string, List<OrderRule>> CrossProductRules;
        /// <summary>
        /// Chain rules keyed by product__v and also by each sub-rule's product__v, each key holding
        /// the parent rule. Rules with an empty product__v land under the empty-string key used by
        /// the order-level checks.
        /// </summary>
        internal IDictionary<string, List<OrderRule>> ChainProductRules;

        /// <summary>
        /// Cluster groupings used by the lookups. Each is assigned in SortDiscountRules only when
        /// its BEST_ flag is set; a null value makes the matching lookup fall back to returning the
        /// first match in the sorted list.
        /// </summary>
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _qtyDiscountOnProductsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _listDiscountOnProductsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _qtyFreeGoodsOnProductsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _listFreeGoodsOnProductsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _qtyFreePercentGoodsOnProductsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _qtyDiscountOnBrandsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _netDiscountOnBrandsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _listDiscountOnBrandsByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _qtyDiscountOnOrderByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _listDiscountOnOrderByCluster;
        private IEnumerable<IGrouping<OrderRuleCluster, OrderRule>> _netDiscountOnOrderByCluster;

        /// <summary>
        /// Rule lists filled by InitDiscountRules and sorted by SortDiscountRules. The Get methods
        /// scan them in that sorted order, so the position of a rule decides which one wins when no
        /// BEST_ flag applies.
        /// </summary>
        private List<OrderRule> _qtyFreeGoodsOnProducts = new List<OrderRule>();
        private List<OrderRule> _listFreeGoodsOnProducts = new List<OrderRule>();
        private List<OrderRule> _qtyFreePercentGoodsOnProducts = new List<OrderRule>();
        private List<OrderRule> _qtyDiscountOnProducts = new List<OrderRule>();
        private List<OrderRule> _listDiscountOnProducts = new List<OrderRule>();
        private List<OrderRule> _qtyDiscountOnBrands = new List<OrderRule>();
        private List<OrderRule> _netDiscountOnBrands = new List<OrderRule>();
        private List<OrderRule> _listDiscountOnBrands = new List<OrderRule>();
        private List<OrderRule> _qtyDiscountOnGroups = new List<OrderRule>();
        private List<OrderRule> _netDiscountOnGroups = new List<OrderRule>();
        private List<OrderRule> _listDiscountOnGroups = new List<OrderRule>();
        private List<OrderRule> _qtyDiscountOnOrder = new List<OrderRule>();
        private List<OrderRule> _listDiscountOnOrder = new List<OrderRule>();
        private List<OrderRule> _netDiscountOnOrder = new List<OrderRule>();
        /// <summary>
        /// Product limits hold only detail and collateral products; limits on other product types
        /// are not stored anywhere.
        /// </summary>
        private List<OrderRule> _limitsOnProducts = new List<OrderRule>();
        private List<OrderRule> _limitsOnBrands = new List<OrderRule>();
        private List<OrderRule> _limitsOnGroups = new List<OrderRule>();
        private List<OrderRule> _limitsOnOrder = new List<OrderRule>();
        private List<OrderRule> _limitsOnDelivery = new List<OrderRule>();
        private List<OrderRule> _paymentTermOnProducts = new List<OrderRule>();
        private List<OrderRule> _paymentTermOnBrands = new List<OrderRule>();
        private List<OrderRule> _paymentTermOnGroups = new List<OrderRule>();
        private List<OrderRule> _paymentTermOnOrder = new List<OrderRule>();
        private List<OrderRule> _deliveryWindowOnProducts = new List<OrderRule>();
        private List<OrderRule> _deliveryWindowOnBrands = new List<OrderRule>();
        private List<OrderRule> _deliveryWindowOnGroups = new List<OrderRule>();
        private List<OrderRule> _deliveryWindowOnOrder = new List<OrderRule>();
        /// <summary>
        /// Order-level delivery rules with a positive min_delivery_time_frame__v;
        /// GetOrderMinimumWindow and GetMinimumWindowConflictRules read this list.
        /// </summary>
        private List<OrderRule> _deliveryMinWindowOnOrder = new List<OrderRule>();
        /// <summary>
        /// Limit rules flagged as cross-product, stored flat rather than keyed;
        /// GetCrossProductLimitRules hands out a copy of this list.
        /// </summary>
        private List<OrderRule> _crossProductLimitRules = new List<OrderRule>();
        /// <summary>
        /// Delivery discount rules by comparison type and level; GetDeliveryDiscountRule selects
        /// one of these six lists through DeliveryDiscountRuleType.
        /// </summary>
        private List<OrderRule> _deliveryDiscountQtyProduct = new List<OrderRule>();
        private List<OrderRule> _deliveryDiscountQtyBrand = new List<OrderRule>();
        private List<OrderRule> _deliveryDiscountQtyGroup = new List<OrderRule>();
        private List<OrderRule> _deliveryDiscountListProduct = new List<OrderRule>();
        private List<OrderRule> _deliveryDiscountListBrand = new List<OrderRule>();
        private List<OrderRule> _deliveryDiscountListGroup = new List<OrderRule>();

        /// <summary>
        /// These are constructed to indicate whether there are any rules evaluated on a search
        /// that currently produce a $0 price. If there are, we should not compute $0 prices.
        /// </summary>
        public bool HasOrderQtyRules { get; private set; }
        /// <summary>
        /// Set together with HasOrderQtyRules and HasOrderNetAmtRules at the end of
        /// InitDiscountRules; before that call all three read false.
        /// </summary>
        public bool HasOrderListAmtRules { get; private set; }
        public bool HasOrderNetAmtRules { get; private set; }

        ///<summary>
        ///Cleanup for rules
        ///</summary>
        public void CleanUpRules() {
            // Cleanup is called on each rule in the lists named here; the lists keep their
            // entries, so lookups still find the same rules afterwards.
            var ruleLists = new List<List<OrderRule>> {
                _qtyFreeGoodsOnProducts,
                _listFreeGoodsOnProducts,
                _qtyFreePercentGoodsOnProducts,
                _qtyDiscountOnProducts,
                _listDiscountOnProducts,
                _qtyDiscountOnBrands,
                _netDiscountOnBrands,
                _listDiscountOnBrands,
                _qtyDiscountOnGroups,
                _netDiscountOnGroups,
                _listDiscountOnGroups,
                _qtyDiscountOnOrder,
                _listDiscountOnOrder,
                _netDiscountOnOrder,
                _limitsOnProducts,
                _limitsOnBrands,
                _limitsOnGroups,
                _limitsOnOrder,
                _limitsOnDelivery,
                _paymentTermOnProducts,
                _paymentTermOnBrands,
                _paymentTermOnGroups,
                _paymentTermOnOrder,
                _deliveryWindowOnProducts,
                _deliveryWindowOnBrands,
                _deliveryWindowOnGroups,
                _deliveryWindowOnOrder,
                _deliveryDiscountQtyProduct,
                _deliveryDiscountQtyBrand,
                _deliveryDiscountQtyGroup,
                _deliveryDiscountListProduct,
                _deliveryDiscountListBrand,
                _deliveryDiscountListGroup
            };
            // A rule that appears in two of these lists has Cleanup called once for each list.
            foreach (var ruleList in ruleLists) {
                foreach (var rule in ruleList) {
                    rule.Cleanup();
                }
            }

        }

        /// <summary>
        /// Initializes the discount rules. Will not re-initialize rules if already initialized
        /// </summary>
        internal void InitDiscountRules() {
            // The dictionaries are created just below, so a second call returns here and cannot
            // add duplicate rules to the lists.
            if (CrossProductRules != null)
                return;

            CrossProductRules = new Dictionary<string, List<OrderRule>>();
            ChainProductRules = new Dictionary<string, List<OrderRule>>();

            // Each fetched rule is routed into at most one list or dictionary, except chain rules,
            // which may sit under several keys. Rules whose type or comparison type has no branch
            // below are dropped.
            var orderRules = RepoPricingRules.GetDiscountPricingRules(_order);

            foreach (OrderRule r in orderRules) {
                // Rules whose matching contract lines are all outside their validity timeframe are
                // ignored before any routing.
                if (HasInvalidContractLineTimeframe(r))
                    continue;

                switch (r.RuleType) {
                    // Delivery discount rules need a product; product-level ones get their
                    // discount ratio from SetUpDiscount right away, while brand and group ones
                    // have no list price to derive it from.
                    case PricingRuleType.delivery_discount_rule__v:
                        if (r.Product == null)
                            continue;
                        switch (r.ComparisonType) {
                            case ComparisonType.Quantity:
                                if (r.Product.IsBrand) {
                                    _deliveryDiscountQtyBrand.Add(r);
                                } else if (r.Product.IsGroup) {
                                    _deliveryDiscountQtyGroup.Add(r);
                                } else {
                                    _deliveryDiscountQtyProduct.Add(r);
                                    SetUpDiscount(r);
                                }
                                break;
                            case ComparisonType.ListValue:
                                if (r.Product.IsBrand) {
                                    _deliveryDiscountListBrand.Add(r);
                                } else if (r.Product.IsGroup) {
                                    _deliveryDiscountListGroup.Add(r);
                                } else {
                                    _deliveryDiscountListProduct.Add(r);
                                    SetUpDiscount(r);
                                }
                                break;
                        }
                        // This runs after SetUpDiscount. A product delivery discount that sets
                        // only net_price__v keeps the ratio computed from its net price; brand and
                        // group rules without an override stay at 0.
                        r.DiscountOverride = r.discount_override__v ?? r.DiscountOverride;
                        // A missing maximum override defaults to 1, meaning a full 100 percent
                        // discount is allowed.
                        r.DiscountOverrideMax = r.discount_override_max__v ?? 1m;
                        break;
                    // Brand rules go to the cross-product or chain dictionaries when flagged,
                    // otherwise to the list for their comparison type. Net value brand rules
                    // cannot be cross-product; such a flag is ignored and the rule goes to the net
                    // list unless it is a chain rule.
                    case PricingRuleType.brand_level_rule__v:
                        switch (r.ComparisonType) {
                            case ComparisonType.Quantity:
                                if (r.cross_product_rule__v)
                                    AddCrossProductRule(r);
                                else if (r.chain_rule__v)
                                    AddChainProductRule(r);
                                else
                                    _qtyDiscountOnBrands.Add(r);
                                break;
                            case ComparisonType.ListValue:
                                if (r.cross_product_rule__v)
                                    AddCrossProductRule(r);
                                else if (r.chain_rule__v)
                                    AddChainProductRule(r);
                                else
                                    _listDiscountOnBrands.Add(r);
                                break;
                            case ComparisonType.NetValue:
                                if (r.chain_rule__v)
                                    AddChainProductRule(r);
                                else
                                    _netDiscountOnBrands.Add(r);
                                break;
                        }
                        // Brand rules never pass through SetUpDiscount, so the override comes only
                        // from discount_override__v, defaulting to 0, whichever list the rule went
                        // to.
                        r.DiscountOverride = r.discount_override__v ?? 0m;
                        r.DiscountOverrideMax = r.discount_override_max__v ?? 1m;
                        break;
                    // Same routing as brand rules, including that net value rules ignore the
                    // cross-product flag.
                    case PricingRuleType.product_group_level_rule__v:
                        switch (r.ComparisonType) {
                            case ComparisonType.Quantity:
                                if (r.cross_product_rule__v)
                                    AddCrossProductRule(r);
                                else if (r.chain_rule__v)
                                    AddChainProductRule(r);
                                else
                                    _qtyDiscountOnGroups.Add(r);
                                break;
                            case ComparisonType.ListValue:
                                if (r.cross_product_rule__v)
                                    AddCrossProductRule(r);
                                else if (r.chain_rule__v)
                                    AddChainProductRule(r);
                                else
                                    _listDiscountOnGroups.Add(r);
                                break;
                            case ComparisonType.NetValue:
                                if (r.chain_rule__v)
                                    AddChainProductRule(r);
                                else
                                    _netDiscountOnGroups.Add(r);
                                break;
                        }
                        // As for brand rules, the override is taken as given, 0 when absent, with
                        // the maximum defaulting to 1.
                        r.DiscountOverride = r.discount_override__v ?? 0m;
                        r.DiscountOverrideMax = r.discount_override_max__v ?? 1m;
                        break;
                    // A discount rule needs either a fixed discount or a net price; with neither
                    // it carries no discount and is skipped. An empty product__v marks an
                    // order-level rule.
                    case PricingRuleType.discount_rule__v:
                        if (!r.discount_override__v.HasValue && !r.net_price__v.HasValue)
                            break;

                        // an empty product signifies order discounts
                        if (r.product__v == string.Empty) {
                            // Order-level rules have no list price to derive a ratio from, so the
                            // override is set here directly. Product rules get theirs in
                            // SetUpDiscount after the loop.
                            r.DiscountOverride = r.discount_override__v ?? 0m;
                            r.DiscountOverrideMax = r.discount_override_max__v ?? 1m;
                        }
                            
                        switch (r.ComparisonType) {
                            case ComparisonType.Quantity:
                                if (r.product__v == string.Empty) {
                                    _qtyDiscountOnOrder.Add(r);
                                } else if (r.cross_product_rule__v) {
                                    AddCrossProductRule(r);
                                } else if (r.chain_rule__v) {
                                    AddChainProductRule(r);
                                } else if (!_order.KitComponentsFixed || !r.Product.IsKit) {
                                    _qtyDiscountOnProducts.Add(r);
                                }
                                break;
                            case ComparisonType.ListValue:
                                if (r.product__v == string.Empty) {
                                    _listDiscountOnOrder.Add(r);
                                } else if (r.cross_product_rule__v) {
                                    AddCrossProductRule(r);
                                } else if (r.chain_rule__v) {
                                    AddChainProductRule(r);
                                } else if (!_order.KitComponentsFixed || !r.Product.IsKit) {
                                    _listDiscountOnProducts.Add(r);
                                }
                                break;
                            case ComparisonType.NetValue:
                                // A net value rule is kept only as a chain rule or as an order
                                // rule; a plain product-level net value rule is stored nowhere.
                                if (r.chain_rule__v) {
                                    AddChainProductRule(r);
                                } else if (r.product__v == string.Empty) {
                                    _netDiscountOnOrder.Add(r);
                                }
                                // not applied at product level
                                break;
                            default:
                                // Other comparison types are accepted only for order-level rules,
                                // which are treated as net value order discounts.
                                if (r.product__v == string.Empty) {
                                    _netDiscountOnOrder.Add(r);
                                }
                                break;
                        }
                        break;
                    case PricingRuleType.free_goods_rule__v:
                        // Free goods rules need a free goods count; unlike discount rules, no
                        // order-level list exists for them.
                        if (!r.free_goods__v.HasValue)
                            break;
                        switch (r.ComparisonType) {
                            case ComparisonType.Quantity:
                                if (r.cross_product_rule__v) {
                                    AddCrossProductRule(r);
                                } else if (r.chain_rule__v) {
                                    AddChainProductRule(r);
                                } else if (!_order.KitComponentsFixed || !r.Product.IsKit) {
                                    _qtyFreeGoodsOnProducts.Add(r);
                                }
                                break;
                            case ComparisonType.ListValue:
                                if (r.cross_product_rule__v) {
                                    AddCrossProductRule(r);
                                } else if (r.chain_rule__v) {
                                    AddChainProductRule(r);
                                } else if (!_order.KitComponentsFixed || !r.Product.IsKit) {
                                    _listFreeGoodsOnProducts.Add(r);
                                }
                                break;
                            case ComparisonType.NetValue:
                                // Only chain rules keep free goods on net value;
                                // HasChainFreeGoodsOnNetValue checks for exactly these.
                                if (r.chain_rule__v) {
                                    AddChainProductRule(r);
                                }
                                // not applied at product level
                                break;
                        }
                        break;
                    case PricingRuleType.free_goods_percentage_rule__v:
                        // Free goods percentage rules are product rules.
                        if (!r.free_goods_percentage__v.HasValue || String.IsNullOrEmpty(r.product__v)) {
                            break;
                        }
                        // Routed like free goods rules, except that any comparison type goes to
                        // the one quantity list, which GetFreePercentGoods scans.
                        if (r.cross_product_rule__v) {
                            AddCrossProductRule(r);
                        } else if (r.chain_rule__v) {
                            AddChainProductRule(r);
                        } else if (!_order.KitComponentsFixed || !r.Product.IsKit) {
                            _qtyFreePercentGoodsOnProducts.Add(r);
                        }
                        break;
                    case PricingRuleType.limit_rule__v:
                        // An empty suggestion text is replaced by the rule name, so limit rules
                        // carry a message to show; a null text is not replaced.
                        if (r.suggestion_text__v == string.Empty)
                            r.suggestion_text__v = r.name__v;

                        // Cross-product limits are checked first, so a flagged rule never reaches
                        // the product, brand, group or order lists.
                        if (r.cross_product_rule__v) {
                            _crossProductLimitRules.Add(r);
                        } else if (r.Product == null) {
                            // Limits without a product apply to the whole order, and delivery
                            // orders keep a separate set that the delivery limit getters read.
                            if (r.delivery_order__v) {
                                _limitsOnDelivery.Add(r);
                            } else {
                                _limitsOnOrder.Add(r);
                            }
                        } else if (r.Product.IsBrand) {
                            _limitsOnBrands.Add(r);
                        } else if (r.Product.IsGroup) {
                            _limitsOnGroups.Add(r);
                        } else if (r.Product.Product.eProductType == EnumProductType.detail || r.Product.Product.eProductType == EnumProductType.collateral) {
                            // case TRF0028535 only check limit rule for detail and collateral product
                            if (r.quantity_max__v != null && r.quantity_min__v == r.quantity_max__v.GetValueOrDefault() && r.ComparisonType == ComparisonType.Quantity) {
                                // A quantity limit whose minimum equals its maximum is kept only
                                // when limit_bound__v is set. For example, min 5 and max 5 is
                                // dropped without the flag, while min 5 and max 10 is always kept.
                                if (r.limit_bound__v) {
                                    _limitsOnProducts.Add(r);
                                }
                            } else {
                                _limitsOnProducts.Add(r);
                            }
                        }
                        break;
                    case PricingRuleType.payment_terms_rule__v:
                        // Payment terms flagged for delivery orders are skipped entirely.
                        if (r.delivery_order__v)
                            break;
                        if (r.Product == null) {
                            _paymentTermOnOrder.Add(r);
                        } else if (r.Product.IsBrand) {
                            _paymentTermOnBrands.Add(r);
                        } else if (r.Product.IsGroup) {
                            _paymentTermOnGroups.Add(r);
                        } else if (r.Product.Product.eProductType == EnumProductType.detail) {
                            // A detail kit's own payment terms count only when its components are
                            // fixed; kit items that are not detail products count only when they
                            // are not.
                            if (r.Product.IsKit) {
                                if (_order.KitComponentsFixed)
                                    _paymentTermOnProducts.Add(r);
                            } else {
                                _paymentTermOnProducts.Add(r); // we want kit detail payment terms
                            }
                        } else if (r.Product.IsKitItem && !_order.KitComponentsFixed) {
                            _paymentTermOnProducts.Add(r);
                        }
                        break;
                    // Delivery period rules without a product describe the order; a positive
                    // minimum time frame sends the rule to the minimum window list before any date
                    // check is made.
                    case PricingRuleType.delivery_period__v:
                        if (r.Product == null) {
                            if (r.min_delivery_time_frame__v > 0) {
                                _deliveryMinWindowOnOrder.Add(r);
                            } else if (r.delivery_end_date__v < r.delivery_start_date__v || (!r.delivery_start_date__v.HasValue && !r.delivery_end_date__v.HasValue)) {
                                // erroneous windows are skipped
                            } else {
                                // Reached when the dates are in order or only one of them is set,
                                // because a comparison with a missing date is false; a window with
                                // only a start date is kept as open-ended.
                                _deliveryWindowOnOrder.Add(r);
                            }
                        } else {
                            // The same date check as for the order branch; product, brand and
                            // group windows with reversed dates or no dates are dropped.
                            if (r.delivery_end_date__v < r.delivery_start_date__v || (!r.delivery_start_date__v.HasValue && !r.delivery_end_date__v.HasValue)) {
                                break;
                            } else if (r.Product.IsBrand) {
                                _deliveryWindowOnBrands.Add(r);
                            } else if (r.Product.IsGroup) {
                                _deliveryWindowOnGroups.Add(r);
                            } else {
                                _deliveryWindowOnProducts.Add(r);
                            }
                        }
                        break;
                }
            }

            // Product discounts are set up after the whole loop so their ratios are computed
            // against _listPrices, which BuildOrderCatalog must already have filled.
            foreach (var rule in _qtyDiscountOnProducts) {
                SetUpDiscount(rule);
            }
            foreach (var rule in _listDiscountOnProducts) {
                SetUpDiscount(rule);
            }
            // Discount and free goods rules whose product is absent from the order catalog are
            // removed, then the rest are sorted by cluster so GetCrossProductDiscount meets the
            // leading cluster first. Only discount rules need a derived ratio.
            foreach (var crossProductRuleKey in CrossProductRules.Values) {
                crossProductRuleKey.RemoveAll(x => (x.RuleType == PricingRuleType.discount_rule__v || x.RuleType == PricingRuleType.free_goods_rule__v) && _order.OrderCatalog.FirstOrDefault(y => y.Product.id == x.Product.Product.id) == null);
                crossProductRuleKey.Sort(OrderRule.CompareByCluster);
                foreach (var rule in crossProductRuleKey) {
                    if (rule.RuleType == PricingRuleType.discount_rule__v) {
                        SetUpDiscount(rule);
                    }
                }
            }
            // The same pruning, sorting and ratio setup as for cross-product rules. A chain rule
            // stored under several keys is set up once per key holding it.
            foreach (var chainProductRuleKey in ChainProductRules.Values) {
                chainProductRuleKey.RemoveAll(x => (x.RuleType == PricingRuleType.discount_rule__v || x.RuleType == PricingRuleType.free_goods_rule__v) && _order.OrderCatalog.FirstOrDefault(y => y.Product.id == x.Product.Product.id) == null);
                chainProductRuleKey.Sort(OrderRule.CompareByCluster);
                foreach (var rule in chainProductRuleKey) {
                    if (rule.RuleType == PricingRuleType.discount_rule__v) {
                        SetUpDiscount(rule);
                    }
                }
            }

            // Computed only after every list and dictionary is filled, because the checks also
            // look at the empty-string keys of the cross-product and chain maps.
            HasOrderQtyRules = HasQtyRulesOnOrder();
            HasOrderListAmtRules = HasListAmtRulesOnOrder();
            HasOrderNetAmtRules = HasNetAmtRulesOnOrder();

            // Sorting runs last so that the cluster groupings built inside it see the completed
            // lists.
            SortDiscountRules();
        }

        /// <summary>
        /// Adds the cross product rule to the CrossProductRules dictionary.
        /// </summary>
        /// <param name="rule">Rule.</param>
        private void AddCrossProductRule(OrderRule rule) {
            // Several rules can share one comparison product, so each key holds a list that grows
            // as rules arrive.
            if (CrossProductRules.ContainsKey(rule.comparison_product__v)) {
                CrossProductRules[rule.comparison_product__v].Add(rule);
            } else {
                CrossProductRules[rule.comparison_product__v] = new List<OrderRule>() { rule };
            }
        }

        /// <summary>
        /// Adds the chain product rule to the ChainProductRules dictionary.
        /// </summary>
        /// <param name="rule">Rule.</param>
        private void AddChainProductRule(OrderRule rule) {
            // The rule is listed under its own product and then under each sub-rule's product,
            // always adding the parent rule, so a lookup by any participating product finds the
            // whole chain.
            if (ChainProductRules.ContainsKey(rule.product__v)) {
                ChainProductRules[rule.product__v].Add(rule);
            } else {
                ChainProductRules[rule.product__v] = new List<OrderRule>() { rule };
            }

            foreach (var subRule in rule.SubRules) {
                if (ChainProductRules.ContainsKey(subRule.product__v)) {
                    ChainProductRules[subRule.product__v].Add(rule);
                } else {
                    ChainProductRules[subRule.product__v] = new List<OrderRule>() { rule };
                }
            }
        }

        private void SortDiscountRules() {
            // Lists are sorted by CompareByCluster before grouping. Group-by keeps the order in
            // which keys first appear, so the clusters and the rules inside each one follow that
            // sort.
            _qtyDiscountOnProducts.Sort(OrderRule.CompareByCluster);
            _listDiscountOnProducts.Sort(OrderRule.CompareByCluster);
            // These query expressions are deferred: each lookup regroups the current list contents
            // when it enumerates them. When the flag is off the field stays null and the lookup
            // takes the first match.
            if (OrderRule.BEST_PRODUCT_DISCOUNT) {
                _qtyDiscountOnProductsByCluster = from x in _qtyDiscountOnProducts group x by x.Cluster;
                _listDiscountOnProductsByCluster = from x in _listDiscountOnProducts group x by x.Cluster;
            }
            _qtyFreeGoodsOnProducts.Sort(OrderRule.CompareByCluster);
            _listFreeGoodsOnProducts.Sort(OrderRule.CompareByCluster);
            if (OrderRule.BEST_FREE_GOODS) {
                _qtyFreeGoodsOnProductsByCluster = from x in _qtyFreeGoodsOnProducts group x by x.Cluster;
                _listFreeGoodsOnProductsByCluster = from x in _listFreeGoodsOnProducts group x by x.Cluster;
            }

            _qtyFreePercentGoodsOnProducts.Sort(OrderRule.CompareByCluster);
            if (OrderRule.BEST_FREE_GOODS) {
                _qtyFreePercentGoodsOnProductsByCluster = from x in _qtyFreePercentGoodsOnProducts group x by x.Cluster;
            }

            _qtyDiscountOnBrands.Sort(OrderRule.CompareByCluster);
            _netDiscountOnBrands.Sort(OrderRule.CompareByCluster);
            _listDiscountOnBrands.Sort(OrderRule.CompareByCluster);
            if (OrderRule.BEST_BRAND_DISCOUNT) {
                _qtyDiscountOnBrandsByCluster = from x in _qtyDiscountOnBrands group x by x.Cluster;
                _netDiscountOnBrandsByCluster = from x in _netDiscountOnBrands group x by x.Cluster;
                _listDiscountOnBrandsByCluster = from x in _listDiscountOnBrands group x by x.Cluster;
            }

            _qtyDiscountOnOrder.Sort(OrderRule.CompareByCluster);
            _listDiscountOnOrder.Sort(OrderRule.CompareByCluster);
            _netDiscountOnOrder.Sort(OrderRule.CompareByCluster);
            if (OrderRule.BEST_ORDER_DISCOUNT) {
                _qtyDiscountOnOrderByCluster = from x in _qtyDiscountOnOrder group x by x.Cluster;
                _listDiscountOnOrderByCluster = from x in _listDiscountOnOrder group x by x.Cluster;
                _netDiscountOnOrderByCluster = from x in _netDiscountOnOrder group x by x.Cluster;
            }

            // Group rules get no cluster grouping, so group lookups always return the first match
            // in sorted order.
            _qtyDiscountOnGroups.Sort(OrderRule.CompareByCluster);
            _netDiscountOnGroups.Sort(OrderRule.CompareByCluster);
            _listDiscountOnGroups.Sort(OrderRule.CompareByCluster);

            _limitsOnProducts.Sort(OrderRule.CompareByCluster);
            _limitsOnBrands.Sort(OrderRule.CompareByCluster);
            _limitsOnGroups.Sort(OrderRule.CompareByCluster);
            _limitsOnOrder.Sort(OrderRule.CompareByCluster);
            _limitsOnDelivery.Sort(OrderRule.CompareByCluster);

            _paymentTermOnProducts.Sort(OrderRule.CompareByCluster);
            _paymentTermOnBrands.Sort(OrderRule.CompareByCluster);
            _paymentTermOnGroups.Sort(OrderRule.CompareByCluster);
            _paymentTermOnOrder.Sort(OrderRule.CompareByCluster);

            _deliveryWindowOnProducts.Sort(OrderRule.CompareByCluster);
            _deliveryWindowOnBrands.Sort(OrderRule.CompareByCluster);
            _deliveryWindowOnGroups.Sort(OrderRule.CompareByCluster);
            _deliveryWindowOnOrder.Sort(OrderRule.CompareByCluster);
            _deliveryMinWindowOnOrder.Sort(OrderRule.CompareByCluster);

            _deliveryDiscountQtyProduct.Sort(OrderRule.CompareByCluster);
            _deliveryDiscountQtyBrand.Sort(OrderRule.CompareByCluster);
            _deliveryDiscountQtyGroup.Sort(OrderRule.CompareByCluster);
            _deliveryDiscountListProduct.Sort(OrderRule.CompareByCluster);
            _deliveryDiscountListBrand.Sort(OrderRule.CompareByCluster);
            _deliveryDiscountListGroup.Sort(OrderRule.CompareByCluster);
        }

        /// <summary>
        /// Sets the default order counts of detail and collateral products from their limit rules.
        /// </summary>
        internal void LoadDefaultCounts() {
            // Used in view mode. Only limit rules on detail and collateral products matter here,
            // and the first such rule seen for a product sets its count; later ones leave it
            // unchanged.
            var orderRules = RepoPricingRules.GetRulesForOrderProductCatalog(_order);

            foreach (OrderRule r in orderRules) {
                if (r.Product == null || HasInvalidContractLineTimeframe(r))
                    continue;

                if (r.RuleType == PricingRuleType.limit_rule__v && (r.Product.Product.eProductType == EnumProductType.detail || r.Product.Product.eProductType == EnumProductType.collateral) && !r.Product.DefaultOrderCount.HasValue) {
                    r.Product.DefaultOrderCount = r.quantity_min__v;
                }
            }
        }

        internal void BuildOrderCatalog() {
            // _listPrices doubles as the built marker, so the catalog is cleared and refilled at
            // most once per instance.
            if (_listPrices != null)
                return;

            _listPrices = new Dictionary<string, OrderRule>();
            // The catalog is emptied before refilling because the list prices decide which
            // products it holds.
            _order.OrderCatalog.Clear();

            var orderRules = RepoPricingRules.GetRulesForOrderProductCatalog(_order);

            foreach (OrderRule r in orderRules) {
                if (r.Product == null || HasInvalidContractLineTimeframe(r))
                    continue;

                switch (r.RuleType) {
                    case PricingRuleType.limit_rule__v:
                        if ((r.Product.Product.eProductType == EnumProductType.detail || r.Product.Product.eProductType == EnumProductType.collateral) && !r.Product.DefaultOrderCount.HasValue) {
                            r.Product.DefaultOrderCount = r.quantity_min__v;
                        }
                        break;
                    case PricingRuleType.list_price_rule__v:
                        // The first list price rule for a product is kept unless a later one
                        // compares as -1 under CompareByCluster. For example, with rules A then B
                        // for one product, B replaces A only when CompareByCluster(B, A) is -1.
                        if (!_listPrices.ContainsKey(r.product__v)) {
                            _listPrices[r.product__v] = r;
                        } else {
                            if (-1 == OrderRule.CompareByCluster(r, _listPrices[r.product__v])) {
                                _listPrices[r.product__v] = r;
                            }
                        }
                        break;
                }
            }

            // Kits and kit items are not added from list prices; kits are added only from the
            // order's products below.
            foreach (var rule in _listPrices.Values) {
                if (rule.Product.IsKit is false && rule.Product.IsKitItem is false) {
                    rule.Product.ListPriceRule = rule;
                    _order.OrderCatalog.Add(rule.Product);
                }
            }

            foreach (var orderProduct in _order.Products) {
                var orderProductVal = orderProduct.Value;
                // Every product already on the order is reset, not only kits.
                orderProductVal.Reset();
                if (orderProductVal is KitOrderProduct kit) {
                    bool hasAllListPrices = true;
                    // A kit qualifies only if each item has a list price and a default order
                    // count. The item's ListPriceRule is assigned before the count check, so an
                    // item may receive a price even when the kit is then left out.
                    foreach (var kitItem in kit.KitItems) {
                        if (!_listPrices.ContainsKey(kitItem.Product.id)) {
                            hasAllListPrices = false;
                            break;
                        }
                        kitItem.ListPriceRule = _listPrices[kitItem.Product.id];
                        if (!kitItem.DefaultOrderCount.HasValue) {
                            hasAllListPrices = false;
                            break;
                        }
                    }
                    if (hasAllListPrices) {
                        // Only kits whose check passed join the catalog; other kits stay on the
                        // order but are not offered.
                        _order.OrderCatalog.Add(orderProductVal);
                    }
                }
            }

            // The catalog is sorted before product details are refreshed for the order's account
            // and before product search is set up.
            _order.OrderCatalog.Sort();
            foreach (var prd in _order.OrderCatalog) {
                prd.UpdateProductInformation(_order.Account.Account.id);
            }
            
            _order.ProductSearch.InitProductSearch();
            _order.ShowNoProductWarning();
        }


        /// <summary>
        /// Child records of the order's contract, read as MContractLine entries; null when the
        /// order has no contract.
        /// </summary>
        private List<SObject> _contractLines;

        // helper method to verify contract line timeframe
        private bool HasInvalidContractLineTimeframe(OrderRule rule) {
            // A rule is invalid only when at least one contract line matches its product and
            // contract and every matching line has an active validity timeframe that fails for the
            // order date. One matching line without an active timeframe, or with a valid one,
            // makes the rule valid.
            if (_contractLines != null) {
                var matchingContractLines = _contractLines.Cast<MContractLine>().Where(x => x.product__v == rule.product__v && x.contract__v == rule.contract__v).ToList();
                // With no matching line the rule is not tied to the contract here and stays valid.
                if (matchingContractLines.Count > 0) {
                    foreach (var contractLine in matchingContractLines) {
                        if (RepoContract.HasContractLineValidityTimeframeActive(contractLine.object_type__v)) {
                            // For example, with two matching lines whose timeframes are both
                            // active, a first that fails and a second that holds, the loop
                            // continues past the first and returns false on the second.
                            if (RepoContract.HasValidContractLineTimeframe(contractLine ,_order.OrderContract, _order.Order.order_date__v))
                                return false;
                            else
                                continue;

                        } else
                            return false;
                    }
                    // Reached only when every matching line had an active timeframe that failed.
                    return true;
                }
            }
            // Without contract lines, or with no matching ones, no rule is filtered out.
            return false;
        }


        /// <summary>
        /// Gets the product list price rule
        /// </summary>
        /// <returns>The product list price rule.</returns>
        /// <param name="p">The product</param>
        internal OrderRule GetProductListPriceRule(string p) {
            // A null id returns null before the dictionary is touched; an unknown id also gives
            // null. _listPrices must already be filled.
            if (p == null)
                return null;

            OrderRule rule = null;
            return _listPrices.TryGetValue(p, out rule) ? rule : null;
        }

        /// <summary>
        /// Gets the free goods on quantity.
        /// </summary>
        /// <returns>The free goods on quantity.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetFreeGoodsOnQuantity(string p, long qty) {
            // Matching needs quantity_min__v ≤ qty ≤ quantity_max__v, with a missing maximum
            // open-ended. For example, min 10 and no max match qty 10 and 500 but not 9.
            if (_qtyFreeGoodsOnProductsByCluster == null) {
                return _qtyFreeGoodsOnProducts.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            // With the BEST flag set, each cluster offers its first matching rule, and a later
            // cluster's candidate replaces the current one only when CompareByMostFreeGoods
            // returns -1, so ties keep the earlier cluster's rule.
            foreach (var cluster in _qtyFreeGoodsOnProductsByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByMostFreeGoods(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the free percent goods.
        /// </summary>
        /// <returns>The free percent goods.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetFreePercentGoods(string p, decimal qty) {
            // If BEST_FREE_GOODS is not configured, pick first rule.
            if (_qtyFreePercentGoodsOnProductsByCluster == null) {
                // Without grouping, the first rule for the product in cluster order whose quantity
                // range holds qty is returned.
                return _qtyFreePercentGoodsOnProducts.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            // BEST_FREE_GOODS will choose the best one based on free goods percent/per order.
            OrderRule rule = null;
            foreach (var cluster in _qtyFreePercentGoodsOnProductsByCluster) {
                // One candidate per cluster; candidates from later clusters win only when
                // CompareByMostPercentFreeGoods returns -1.
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByMostPercentFreeGoods(potentialMatchRule, rule) == -1) {
                        // If free goods percentages are equal, CompareByMostPercentFreeGoods will consider free goods/per order.
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the free goods on list value.
        /// </summary>
        /// <returns>The free goods on list value.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetFreeGoodsOnListValue(string p, decimal qty) {
            // Same matching as the quantity version, but qty here is a list value amount compared
            // against the rule's quantity range.
            if (_listFreeGoodsOnProductsByCluster == null) {
                return _listFreeGoodsOnProducts.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            foreach (var cluster in _listFreeGoodsOnProductsByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByMostFreeGoods(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the product quantity discount with highest priority.
        /// </summary>
        /// <returns>The product quantity discount with highest priority.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetProductQuantityDiscount(string p, long qty) {
            // Without grouping, the first rule in cluster order whose range holds qty wins. For
            // example, with qty 12, rule A (10 to 20) listed before rule B (5 and up), A is
            // returned even if B's discount is larger.
            if (_qtyDiscountOnProductsByCluster == null) {
                return _qtyDiscountOnProducts.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            // With grouping, A and B from the example above would be compared by
            // CompareByBestDiscount, and B would replace A only when that returns -1.
            foreach (var cluster in _qtyDiscountOnProductsByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the product list value discount with highest priority.
        /// </summary>
        /// <returns>The product list value discount with highest priority.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">nullable quantity to deal with nulls. We avereage null quantities from quick add from the dialog</param>
        internal OrderRule GetProductListValueDiscount(string p, decimal? qty) {
            // A null amount gives no discount rather than matching an open range.
            if (!qty.HasValue)
                return null;

            if (_listDiscountOnProductsByCluster == null) {
                return _listDiscountOnProducts.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            foreach (var cluster in _listDiscountOnProductsByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the brand quantity discount with the highest priority.
        /// </summary>
        /// <returns>The brand quantity discount with the highest priority.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetBrandQuantityDiscount(string p, long qty) {
            // Same selection as the product lookups, over brand rules keyed by the brand's product
            // id.
            if (_qtyDiscountOnBrandsByCluster == null) {
                return _qtyDiscountOnBrands.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            foreach (var cluster in _qtyDiscountOnBrandsByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the brand list value discount with the highest priority.
        /// </summary>
        /// <returns>The brand list value discount.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetBrandListValueDiscount(string p, decimal qty) {
            // The value passed is the brand's list value amount, compared against the quantity
            // range fields.
            if (_listDiscountOnBrandsByCluster == null) {
                return _listDiscountOnBrands.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            foreach (var cluster in _listDiscountOnBrandsByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the brand net value discount with the highest priority.
        /// </summary>
        /// <returns>The brand net value discount with the highest priority.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetBrandNetValueDiscount(string p, decimal qty) {
            // Net value brand lookup; with grouping the best candidate across clusters wins by
            // CompareByBestDiscount.
            if (_netDiscountOnBrandsByCluster == null) {
                return _netDiscountOnBrands.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            foreach (var cluster in _netDiscountOnBrandsByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.product__v == p &&
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the group quantity discount with highest priority.
        /// </summary>
        /// <returns>The group quantity discount with highest priority.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetGroupQuantityDiscount(string p, long qty) {
            // Group rules have no cluster grouping, so this returns the first in-range rule in
            // cluster order.
            return _qtyDiscountOnGroups.FirstOrDefault(x =>
                x.product__v == p &&
                x.quantity_min__v <= qty &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
        }

        /// <summary>
        /// Gets the group list value discount with highest priority.
        /// </summary>
        /// <returns>The group list value discount.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetGroupListValueDiscount(string p, decimal qty) {
            // First in-range list value group rule in cluster order.
            return _listDiscountOnGroups.FirstOrDefault(x =>
                x.product__v == p &&
                x.quantity_min__v <= qty &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
        }

        /// <summary>
        /// Gets the group net value discount with highest priority.
        /// </summary>
        /// <returns>The group net value discount with highest priority.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">quantity.</param>
        internal OrderRule GetGroupNetValueDiscount(string p, decimal qty) {
            // First in-range net value group rule in cluster order.
            return _netDiscountOnGroups.FirstOrDefault(x =>
                x.product__v == p &&
                x.quantity_min__v <= qty &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
        }

        /// <summary>
        /// Gets the order quantity discount.
        /// </summary>
        /// <returns>The order quantity discount.</returns>
        /// <param name="qty">qty.</param>
        internal OrderRule GetOrderQuantityDiscount(long qty) {
            // Order rules carry no product, so only the quantity range is checked.
            if (_qtyDiscountOnOrderByCluster == null) {
                return _qtyDiscountOnOrder.FirstOrDefault(x =>
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));
            }

            OrderRule rule = null;
            foreach (var cluster in _qtyDiscountOnOrderByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.quantity_min__v <= qty &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= qty));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the order list value discount.
        /// </summary>
        /// <returns>The order list value discount.</returns>
        /// <param name="value">value.</param>
        internal OrderRule GetOrderListValueDiscount(decimal value) {
            // The order's list value is compared against the quantity range fields of order-level
            // list discounts.
            if (_listDiscountOnOrderByCluster == null) {
                return _listDiscountOnOrder.FirstOrDefault(x =>
                    x.quantity_min__v <= value &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= value));
            }

            OrderRule rule = null;
            foreach (var cluster in _listDiscountOnOrderByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.quantity_min__v <= value &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= value));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the order net value discount.
        /// </summary>
        /// <returns>The order net value discount.</returns>
        /// <param name="value">value.</param>
        internal OrderRule GetOrderNetValueDiscount(decimal value) {
            // Net value order discounts also hold the order rules whose comparison type fell to
            // the default branch in InitDiscountRules.
            if (_netDiscountOnOrderByCluster == null) {
                return _netDiscountOnOrder.FirstOrDefault(x =>
                    x.quantity_min__v <= value &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= value));
            }

            OrderRule rule = null;
            foreach (var cluster in _netDiscountOnOrderByCluster) {
                var potentialMatchRule = cluster.FirstOrDefault(x =>
                    x.quantity_min__v <= value &&
                    (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= value));

                if (potentialMatchRule != null) {
                    if (rule == null) {
                        rule = potentialMatchRule;
                    } else if (OrderRule.CompareByBestDiscount(potentialMatchRule, rule) == -1) {
                        rule = potentialMatchRule;
                    }
                }
            }

            return rule;
        }

        /// <summary>
        /// Gets the delivery discount rule.
        /// </summary>
        /// <returns>The delivery discount rule.</returns>
        /// <param name="ruleType">delivery discount rule type.</param>
        internal OrderRule GetDeliveryDiscountRule(DeliveryDiscountRuleType ruleType, string p, int idx, List<decimal> quantities, List<DateTime?> dates, out string suggestionText) {
            // suggestionText is cleared first so it stays null on every early return.
            suggestionText = null;

            // quantities and dates are parallel lists, one entry per delivery, and idx selects the
            // delivery being priced; mismatched lengths or an index past the end give no rule.
            if (quantities == null || dates == null || quantities.Count != dates.Count || idx >= quantities.Count || idx >= dates.Count)
                return null;

            List<OrderRule> deliveryDiscountRules = null;
            // An unknown type leaves the list null and returns null just below.
            switch (ruleType) {
                case RulesForOrder.DeliveryDiscountRuleType.ProductQuantity:
                    deliveryDiscountRules = _deliveryDiscountQtyProduct;
                    break;
                case RulesForOrder.DeliveryDiscountRuleType.ProductListAmt:
                    deliveryDiscountRules = _deliveryDiscountListProduct;
                    break;
                case RulesForOrder.DeliveryDiscountRuleType.BrandQuantity:
                    deliveryDiscountRules = _deliveryDiscountQtyBrand;
                    break;
                case RulesForOrder.DeliveryDiscountRuleType.BrandListAmt:
                    deliveryDiscountRules = _deliveryDiscountListBrand;
                    break;
                case RulesForOrder.DeliveryDiscountRuleType.GroupQuantity:
                    deliveryDiscountRules = _deliveryDiscountQtyGroup;
                    break;
                case RulesForOrder.DeliveryDiscountRuleType.GroupListAmt:
                    deliveryDiscountRules = _deliveryDiscountListGroup;
                    break;
                default:
                    break;
            }

            if (deliveryDiscountRules == null || deliveryDiscountRules.Count == 0)
                return null;

            var date = dates[idx];
            // A delivery without a date cannot be matched against preferred windows, so no rule
            // applies.
            if (date == null)
                return null;

            // Clusters are visited in order of first appearance in the sorted list, and within
            // each cluster the rules are split again by Hierarchy; the first group that yields a
            // match decides the result.
            var deliveryDiscountRuleGroupedByCluster = from x in deliveryDiscountRules group x by x.Cluster;
            foreach (var deliveryDiscounts in deliveryDiscountRuleGroupedByCluster) {
                var groupByHierarchy = from x in deliveryDiscounts group x by x.Hierarchy;
                foreach (var hierarchy in groupByHierarchy) {
                    // Within a group only rules for the requested product are considered.
                    var rules = hierarchy.Where(x => x.product__v == p).ToList();
                    if (rules.Count == 0)
                        continue;

                    // Rules with both preferred delivery dates set are tried first; rules with
                    // either date missing form the fallback set.
                    var rulesWithPreferredDeliveryDates = rules.Where(x => (x.preferred_delivery_start_date__v != null && x.preferred_delivery_end_date__v != null)).ToList();
                    var rulesWithoutPreferredDeliveryDates = rules.Except(rulesWithPreferredDeliveryDates).ToList();

                    // Window bounds are inclusive, so a delivery dated exactly on the start or end
                    // date matches.
                    var matchingPreferredDeliveryDateRules = rulesWithPreferredDeliveryDates.Where(x => date >= x.preferred_delivery_start_date__v && date <= x.preferred_delivery_end_date__v).ToList();
                    // Find rule that matches dates
                    if (matchingPreferredDeliveryDateRules.Count > 0) {
                        for (int i = 0; i < matchingPreferredDeliveryDateRules.Count; i++) {
                            var matchingRule = matchingPreferredDeliveryDateRules[i];
                            decimal qty = 0;
                            // With include_all_preferred_deliveries__v, the quantities of every
                            // delivery dated inside the window are summed. For example, with
                            // deliveries on days 1, 10 and 40 of quantities 4, 6 and 5 and a
                            // window covering days 1 to 30, qty is 10 whichever of the first two
                            // is priced.
                            if (matchingRule.include_all_preferred_deliveries__v == true) {
                                for (int j = 0; j < dates.Count; j++) {
                                    var quantityDate = dates[j];
                                    if (quantityDate >= matchingRule.preferred_delivery_start_date__v && quantityDate <= matchingRule.preferred_delivery_end_date__v)
                                        qty += quantities[j];
                                }
                            } else {
                                // Otherwise only the priced delivery's own quantity counts.
                                qty = quantities[idx];
                            }

                            // A summed quantity above the maximum skips this rule but lets the
                            // next matching rule be tried.
                            if (qty >= matchingRule.quantity_min__v) {
                                if (matchingRule.quantity_max__v != null && qty > matchingRule.quantity_max__v)
                                    continue;

                                // Text is returned only when the threshold is set and reached; the
                                // rule itself is returned either way.
                                if (string.IsNullOrEmpty(matchingRule.suggestion_text__v) == false && matchingRule.suggestion_threshold__v != null && qty >= matchingRule.suggestion_threshold__v) {
                                    suggestionText = matchingRule.suggestion_text__v;
                                }
                                return matchingRule;
                            }
                        }
                    }

                    // find rules that don't describe the date as an exception
                    foreach (var rule in rulesWithoutPreferredDeliveryDates) {
                        // if qty entered in purchase level match the condition in upsell rule
                     if (quantities[idx] >= rule.quantity_min__v) {
                            // Fallback rules always use the priced delivery's own quantity; a rule
                            // above its maximum is skipped and the next one tried.
                            if (rule.quantity_max__v != null && quantities[idx] > rule.quantity_max__v)
                                continue;
                            if (string.IsNullOrEmpty(rule.suggestion_text__v) == false && rule.suggestion_threshold__v != null && quantities[idx] >= rule.suggestion_threshold__v) {
                                suggestionText = rule.suggestion_text__v;
                            }
                            // Returning here means a fallback rule in this group wins over any
                            // preferred-date rule in later groups.
                            return rule;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the product quantity limit.
        /// </summary>
        /// <returns>The product quantity limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetProductQuantityLimit(string p) {
            // Limits have no range to match; the first quantity limit in cluster order for the
            // product is returned.
            return _limitsOnProducts.FirstOrDefault(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.Quantity);
        }

        /// <summary>
        /// Gets the brand quantity limit.
        /// </summary>
        /// <returns>The brand quantity limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetBrandQuantityLimit(string p) {
            return _limitsOnBrands.FirstOrDefault(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.Quantity);
        }

        /// <summary>
        /// Gets the group quantity limit.
        /// </summary>
        /// <returns>The group quantity limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetGroupQuantityLimit(string p) {
            return _limitsOnGroups.FirstOrDefault(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.Quantity);
        }

        /// <summary>
        /// Gets the order quantity limit.
        /// </summary>
        /// <returns>The order quantity limit.</returns>
        internal OrderRule GetOrderQuantityLimit() {
            // Delivery limits are held separately, so this never returns a delivery-order rule.
            return _limitsOnOrder.FirstOrDefault(x =>
                x.ComparisonType == ComparisonType.Quantity);
        }

        /// <summary>
        /// Gets the cross product quantity limit.
        /// </summary>
        /// <returns>The cross product quantity limit.</returns>
        internal List<OrderRule> GetCrossProductLimitRules() {
            // Returns a copy, so callers can change the result without touching the stored list.
            return _crossProductLimitRules.ToList();
        }        

        /// <summary>
        /// Gets the order quantity limit.
        /// </summary>
        /// <returns>The order quantity limit.</returns>
        internal OrderRule GetDeliveryOrderQuantityLimit() {
            // First quantity limit in cluster order among delivery-order limits.
            return _limitsOnDelivery.Find(x => 
                x.ComparisonType == ComparisonType.Quantity);
        }

        /// <summary>
        /// Gets the order net value limit.
        /// </summary>
        /// <returns>The order net value limit.</returns>
        internal OrderRule GetOrderNetValueLimit() {
            // First net value limit among order limits, in cluster order.
            return _limitsOnOrder.Find(x =>
                x.ComparisonType == ComparisonType.NetValue);
        }

        /// <summary>
        /// Gets the order net value limit.
        /// </summary>
        /// <returns>The order net value limit.</returns>
        internal OrderRule GetDeliveryOrderNetValueLimit() {
            return _limitsOnDelivery.Find(x =>
                x.ComparisonType == ComparisonType.NetValue);
        }

        /// <summary>
        /// Gets the group net value limit.
        /// </summary>
        /// <returns>The group net value limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetGroupNetValueLimit(string p) {
            return _limitsOnGroups.Find(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.NetValue);
        }

        /// <summary>
        /// Gets the brand net value limit.
        /// </summary>
        /// <returns>The brand net value limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetBrandNetValueLimit(string p) {
            return _limitsOnBrands.Find(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.NetValue);
        }

        /// <summary>
        /// Gets the product net value limit.
        /// </summary>
        /// <returns>The product net value limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetProductNetValueLimit(string p) {
            return _limitsOnProducts.Find(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.NetValue);
        }

        /// <summary>
        /// Gets the product list value limit.
        /// </summary>
        /// <returns>The product list value limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetProductListValueLimit(string p) {
            return _limitsOnProducts.Find(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.ListValue);
        }

        /// <summary>
        /// Gets the brand list value limit.
        /// </summary>
        /// <returns>The brand list value limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetBrandListValueLimit(string p) {
            return _limitsOnBrands.Find(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.ListValue);
        }

        /// <summary>
        /// Gets the group list value limit.
        /// </summary>
        /// <returns>The group list value limit.</returns>
        /// <param name="p">product.</param>
        internal OrderRule GetGroupListValueLimit(string p) {
            return _limitsOnGroups.Find(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.ListValue);
        }

        /// <summary>
        /// Gets the order list value limit.
        /// </summary>
        /// <returns>The order list value limit.</returns>
        internal OrderRule GetOrderListValueLimit() {
            return _limitsOnOrder.Find(x =>
                x.ComparisonType == ComparisonType.ListValue);
        }

        /// <summary>
        /// Gets the order list value limit.
        /// </summary>
        /// <returns>The order list value limit.</returns>
        internal OrderRule GetDeliveryOrderListValueLimit() {
            return _limitsOnDelivery.Find(x =>
                x.ComparisonType == ComparisonType.ListValue);
        }

        /// <summary>
        /// Gets the product delivery window.
        /// </summary>
        /// <returns>The product delivery window.</returns>
        /// <param name="p">product</param>
        internal List<OrderRule> GetProductDeliveryWindow(string p) {
            // Returns the leading run of rules that share the first rule's cluster, so several
            // windows from one cluster can apply together.
            return GetSortedPriceBookRules(_deliveryWindowOnProducts.Where(x =>
                x.product__v == p).ToList());
        }

        /// <summary>
        /// Gets the brand delivery window.
        /// </summary>
        /// <returns>The brand delivery window.</returns>
        /// <param name="p">product</param>
        internal List<OrderRule> GetBrandDeliveryWindow(string p) {
            return GetSortedPriceBookRules(_deliveryWindowOnBrands.Where(x =>
                x.product__v == p).ToList());
        }

        /// <summary>
        /// Gets the product delivery window.
        /// </summary>
        /// <returns>The product delivery window.</returns>
        /// <param name="p">product</param>
        internal List<OrderRule> GetGroupDeliveryWindow(string p) {
            return GetSortedPriceBookRules(_deliveryWindowOnGroups.Where(x =>
                x.product__v == p).ToList());
        }

        /// <summary>
        /// Gets the order delivery window.
        /// </summary>
        /// <returns>The order delivery window.</returns>
        internal List<OrderRule> GetOrderDeliveryWindow() {
            // The whole order window list goes through the same cluster cut.
            return GetSortedPriceBookRules(_deliveryWindowOnOrder.ToList());
        }

        /// <summary>
        /// Determines if two rules have any conflicting price books or delivery dates
        /// </summary>
        /// <param name="rule1"></param>
        /// <param name="rule2"></param>
        /// <returns></returns>
        public static bool DateConflict(OrderRule rule1, OrderRule rule2) {
            // Returns true when the two rules cannot coexist: different price books, or dates that
            // overlap or are open-ended. It returns false only for the same price book with date
            // ranges that do not touch.
            if (rule1.price_book__v != rule2.price_book__v)
                return true;

            // A rule with no dates at all covers all time, so it conflicts with anything.
            if (rule1.delivery_start_date__v == null && rule1.delivery_end_date__v == null)
                return true;
            if (rule2.delivery_start_date__v == null && rule2.delivery_end_date__v == null)
                return true;

            // Two windows both open at the start, or both open at the end, always overlap.
            if (rule1.delivery_start_date__v == null && rule2.delivery_start_date__v == null)
                return true;

            if (rule1.delivery_end_date__v == null && rule2.delivery_end_date__v == null)
                return true;

            // An open start conflicts when its end reaches the other's start; an open end
            // conflicts when its start is not after the other's end. For example, days 1 to 10
            // against day 5 onward conflict.
            if (rule1.delivery_start_date__v == null && rule1.delivery_end_date__v >= rule2.delivery_start_date__v)
                return true;

            if (rule2.delivery_start_date__v == null && rule2.delivery_end_date__v >= rule1.delivery_start_date__v)
                return true;

            if (rule1.delivery_end_date__v == null && rule1.delivery_start_date__v <= rule2.delivery_end_date__v)
                return true;

            if (rule2.delivery_end_date__v == null && rule2.delivery_start_date__v <= rule1.delivery_end_date__v)
                return true;

            // Closed ranges conflict when either one's start or end falls inside the other, bounds
            // included.
            if (rule1.delivery_start_date__v >= rule2.delivery_start_date__v && rule1.delivery_start_date__v <= rule2.delivery_end_date__v)
                return true;

            if (rule1.delivery_end_date__v >= rule2.delivery_start_date__v && rule1.delivery_end_date__v <= rule2.delivery_end_date__v)
                return true;

            if (rule2.delivery_start_date__v >= rule1.delivery_start_date__v && rule2.delivery_start_date__v <= rule1.delivery_end_date__v)
                return true;

            if (rule2.delivery_end_date__v >= rule1.delivery_start_date__v && rule2.delivery_end_date__v <= rule1.delivery_end_date__v)
                return true;

            // For example, the same price book with days 1 to 10 and days 11 to 20 passes every
            // check and returns false.
            return false;
        }

        /// <summary>
        /// Gets the order minimum window.
        /// </summary>
        /// <returns>The order minimum window.</returns>
        public OrderRule GetOrderMinimumWindow() {
            // The first minimum window rule in cluster order, or null when none exists.
            return _deliveryMinWindowOnOrder.FirstOrDefault();
        }

        /// <summary>
        /// Gets the minimum window conflict rules.
        /// </summary>
        /// <returns>The minimum window conflict rules.</returns>
        internal List<OrderRule> GetMinimumWindowConflictRules() {
            // Returns the rules sharing the leading cluster when at least two do; otherwise the
            // list is empty, including when only one rule exists.
            List<OrderRule> rules = new List<OrderRule>();

            if (_deliveryMinWindowOnOrder.Count > 1) {
                var firstRule = _deliveryMinWindowOnOrder[0];
                rules.Add(firstRule);
                for (int i = 1; i < _deliveryMinWindowOnOrder.Count; i++) {
                    // The list is sorted by cluster, so the first rule from another cluster ends
                    // the run.
                    if (0 != OrderRule.CompareByCluster(firstRule, _deliveryMinWindowOnOrder[i]))
                        break;
                    rules.Add(_deliveryMinWindowOnOrder[i]);
                }

                if (rules.Count < 2)
                    rules.Clear();
            }

            return rules;
        }

        /// <summary>
        /// Gets the cross product discount and puts the rebates into order
        /// </summary>
        /// <param name="cmpPrd">Comparison product (key)</param>
        /// <param name="type">Comparison type (qty, list, net qty)</param>
        /// <param name="value">Value to compare to</param>
        internal void GetCrossProductDiscount(string cmpPrd, ComparisonType type, decimal value) {
            // Requires InitDiscountRules to have run; a comparison product with no rules adds
            // nothing.
            List<OrderRule> crossProductRules = null;
            if (!CrossProductRules.TryGetValue(cmpPrd, out crossProductRules)) {
                return;
            }
            // Percentage free goods rules are handled by GetPercentFreeCrossProductDiscount, so
            // they are filtered out here.
            var matchingRules = crossProductRules
                .Where(x => x.ComparisonType == type &&
                            x.RuleType != PricingRuleType.free_goods_percentage_rule__v &&
                            x.quantity_min__v <= value &&
                            (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= value));
            // One rebate is chosen per rewarded product and rule type, so a product can receive
            // both a discount and a free goods rebate.
            var rulesGroupedByProducts = from x in matchingRules group x by x.product__v + x.RuleType.ToString();
            foreach (var productRules in rulesGroupedByProducts) {
                OrderRule productMatchRule = null;
                // Only the first rule met from each cluster may compete; later rules of a cluster
                // already seen never replace the current choice.
                HashSet<OrderRuleCluster> seenClusters = new HashSet<OrderRuleCluster>();
                foreach (var rule in productRules) {
                    if (productMatchRule == null) {
                        productMatchRule = rule;
                        seenClusters.Add(rule.Cluster);
                        continue;
                    }

                    // The first rule seeds the choice. A later rule replaces it only when the BEST
                    // flag for its kind is set and its comparator returns -1, so with the flag off
                    // the earliest rule in cluster order wins.
                    switch (rule.RuleType) {
                        case PricingRuleType.discount_rule__v:
                            // Product discounts use the product flag and rules without a product
                            // use the order flag.
                            if (rule.Product != null) {
                                if (OrderRule.BEST_PRODUCT_DISCOUNT && !seenClusters.Contains(rule.Cluster) && OrderRule.CompareByBestDiscount(rule, productMatchRule) == -1) {
                                    productMatchRule = rule;
                                }
                            } else {
                                if (OrderRule.BEST_ORDER_DISCOUNT && !seenClusters.Contains(rule.Cluster) && OrderRule.CompareByBestDiscount(rule, productMatchRule) == -1) {
                                    productMatchRule = rule;
                                }
                            }
                            break;
                        case PricingRuleType.brand_level_rule__v:
                            if (OrderRule.BEST_BRAND_DISCOUNT && !seenClusters.Contains(rule.Cluster) && OrderRule.CompareByBestDiscount(rule, productMatchRule) == -1) {
                                productMatchRule = rule;
                            }
                            break;
                        case PricingRuleType.free_goods_rule__v:
                            if (OrderRule.BEST_FREE_GOODS && !seenClusters.Contains(rule.Cluster) && OrderRule.CompareByMostFreeGoods(rule, productMatchRule) == -1) {
                                productMatchRule = rule;
                            }
                            break;
                    }
                    seenClusters.Add(rule.Cluster);
                }
                if (productMatchRule != null) {
                    // Each winner is appended to the order's rebate list; nothing here clears that
                    // list first.
                    _order.CrossProductRebates.Add(productMatchRule);
                }
            }
        }

        /// <summary>
        /// Gets the percent free cross product discount and puts the rebates into order
        /// </summary>
        /// <param name="cmpPrd">Comparison product (key)</param>
        /// <param name="value">Value to compare to</param>
        internal void GetPercentFreeCrossProductDiscount(string cmpPrd, decimal value) {
            // Same flow as GetCrossProductDiscount, restricted to percentage free goods rules of
            // any comparison type.
            List<OrderRule> crossProductRules = null;
            if (!CrossProductRules.TryGetValue(cmpPrd, out crossProductRules)) {
                return;
            }
            var matchingRules = crossProductRules
                .Where(x => x.RuleType == PricingRuleType.free_goods_percentage_rule__v &&
                            x.quantity_min__v <= value &&
                            (!x.quantity_max__v.HasValue || x.quantity_max__v.Value >= value));
            // Rules are grouped by product only, since all share one rule type.
            var rulesGroupedByProduct = from x in matchingRules group x by x.product__v;

            foreach (var productRule in rulesGroupedByProduct) {
                OrderRule productMatchRule = null;
                HashSet<OrderRuleCluster> seenClusters = new HashSet<OrderRuleCluster>();
                foreach (var rule in productRule) {
                    if (productMatchRule == null) {
                        productMatchRule = rule;
                        seenClusters.Add(rule.Cluster);
                        continue;
                    }

                    // A later rule wins only under BEST_FREE_GOODS, from a cluster not yet seen,
                    // and when CompareByMostPercentFreeGoods returns -1.
                    if (OrderRule.BEST_FREE_GOODS && !seenClusters.Contains(rule.Cluster) && OrderRule.CompareByMostPercentFreeGoods(rule, productMatchRule) == -1) {
                        productMatchRule = rule;
                    }
                    seenClusters.Add(rule.Cluster);
                }
                if (productMatchRule != null) {
                    _order.CrossProductRebates.Add(productMatchRule);
                }
            }
        }

        /// <summary>
        /// Gets the product quantity payment term.
        /// </summary>
        /// <returns>The product quantity payment term.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">qty.</param>
        internal List<OrderRule> GetProductQuantityPaymentTerm(string p, long qty) {
            // All in-range quantity terms for the product are gathered, then cut to those sharing
            // the leading cluster.
            var rules = _paymentTermOnProducts.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.Quantity &&
                x.quantity_min__v <= qty &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= qty)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the product list value payment term.
        /// </summary>
        /// <returns>The product list value payment term.</returns>
        /// <param name="p">product.</param>
        /// <param name="value">value.</param>
        internal List<OrderRule> GetProductListValuePaymentTerm(string p, decimal value) {
            // The product's list value is compared against the quantity range fields.
            var rules = _paymentTermOnProducts.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.ListValue &&
                x.quantity_min__v <= value &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= value)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the brand quantity payment term.
        /// </summary>
        /// <returns>The brand quantity payment term.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">qty.</param>
        internal List<OrderRule> GetBrandQuantityPaymentTerm(string p, long qty) {
            // Brand quantity terms, cut to the leading cluster.
            var rules = _paymentTermOnBrands.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.Quantity &&
                x.quantity_min__v <= qty &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= qty)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the brand list value payment term.
        /// </summary>
        /// <returns>The brand list value payment term.</returns>
        /// <param name="p">product.</param>
        /// <param name="value">value.</param>
        internal List<OrderRule> GetBrandListValuePaymentTerm(string p, decimal value) {
            // Brand list value terms, cut to the leading cluster.
            var rules = _paymentTermOnBrands.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.ListValue &&
                x.quantity_min__v <= value &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= value)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        internal List<OrderRule> GetBrandNetValuePaymentTerm(string p, decimal value) {
            // Brand net value terms, cut to the leading cluster.
            var rules = _paymentTermOnBrands.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.NetValue &&
                x.quantity_min__v <= value &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= value)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the group quantity payment term.
        /// </summary>
        /// <returns>The group quantity payment term.</returns>
        /// <param name="p">product.</param>
        /// <param name="qty">qty.</param>
        internal List<OrderRule> GetGroupQuantityPaymentTerm(string p, long qty) {
            // Group quantity terms, cut to the leading cluster.
            var rules = _paymentTermOnGroups.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.Quantity &&
                x.quantity_min__v <= qty &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= qty)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the group list value payment term.
        /// </summary>
        /// <returns>The group list value payment term.</returns>
        /// <param name="p">product.</param>
        /// <param name="value">value.</param>
        internal List<OrderRule> GetGroupListValuePaymentTerm(string p, decimal value) {
            // Group list value terms, cut to the leading cluster.
            var rules = _paymentTermOnGroups.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.ListValue &&
                x.quantity_min__v <= value &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= value)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the group net value payment term.
        /// </summary>
        /// <returns>The group net value payment term.</returns>
        /// <param name="p">product.</param>
        /// <param name="value">value.</param>
        internal List<OrderRule> GetGroupNetValuePaymentTerm(string p, decimal value) {
            // Group net value terms, cut to the leading cluster.
            var rules = _paymentTermOnGroups.Where(x =>
                x.product__v == p &&
                x.ComparisonType == ComparisonType.NetValue &&
                x.quantity_min__v <= value &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= value)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the order quantity payment term.
        /// </summary>
        /// <returns>The order quantity payment term.</returns>
        /// <param name="qty">qty.</param>
        internal List<OrderRule> GetOrderQuantityPaymentTerm(long qty) {
            // Order-level terms have no product, so only comparison type and range filter them.
            var rules = _paymentTermOnOrder.Where(x =>
                x.ComparisonType == ComparisonType.Quantity &&
                x.quantity_min__v <= qty &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= qty)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Gets the order list value payment term.
        /// </summary>
        /// <returns>The order list value payment term.</returns>
        /// <param name="value">value.</param>
        internal List<OrderRule> GetOrderListValuePaymentTerm(decimal value) {
            // Order list value terms, cut to the leading cluster.
            var rules = _paymentTermOnOrder.Where(x =>
                x.ComparisonType == ComparisonType.ListValue &&
                x.quantity_min__v <= value &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= value)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        internal List<OrderRule> GetOrderNetValuePaymentTerm(decimal value) {
            // Order net value terms, cut to the leading cluster.
            var rules = _paymentTermOnOrder.Where(x =>
                x.ComparisonType == ComparisonType.NetValue &&
                x.quantity_min__v <= value &&
                (!x.quantity_max__v.HasValue || x.quantity_max__v >= value)).ToList();
            return GetSortedPriceBookRules(rules);
        }

        /// <summary>
        /// Sorts the rules by price book ID and returns only the rules off the front
        /// </summary>
        /// <returns>The sorted price book rules.</returns>
        /// <param name="rules">Rules.</param>
        private List<OrderRule> GetSortedPriceBookRules(List<OrderRule> rules) {
            // Assumes the input is already in cluster order; callers pass filtered slices of
            // sorted lists, and Where keeps that order. An empty input gives an empty list, never
            // null.
            List<OrderRule> returnVal = new List<OrderRule>();
            if (rules.Count == 0)
                return returnVal;

            var firstRule = rules[0];
            returnVal.Add(rules[0]);

            for (int i = 1; i < rules.Count; i++) {
                var rule = rules[i];
                // For example, clusters A, A, B give the first two rules; the loop stops at the
                // first rule from another cluster.
                if (0 != OrderRule.CompareByCluster(rule, firstRule)) {
                    break;
                }

                returnVal.Add(rule);
            }

            return returnVal;
        }

        /// <summary>
        /// Sets the discount override and min value.
        /// </summary>
        /// <param name="rule">Rule.</param>
        private void SetUpDiscount(OrderRule rule) {
            // A rule whose product has no list price keeps whatever override it already had.
            // _listPrices must be filled, which the view-mode constructor does not do.
            if (!_listPrices.ContainsKey(rule.product__v))
                return; // the rule may be on a product that doesn't exist

            var listPriceRule = _listPrices[rule.product__v];
            // A fixed discount takes precedence over a net price.
            if (rule.discount_override__v.HasValue) {
                rule.DiscountOverride = rule.discount_override__v.Value;
            } else if (rule.net_price__v.HasValue) {
                // prevent divide by 0
                if (listPriceRule.list_price__v == 0m) {
                    rule.DiscountOverride = 0m;
                } else {
                    // For example, list price 10 and net price 8 give an override of (10 - 8) / 10
                    // = 0.2.
                    rule.DiscountOverride = (listPriceRule.list_price__v - rule.net_price__v.Value) / listPriceRule.list_price__v;
                }
            }

            if (rule.discount_override_max__v.HasValue) {
                // For example, a maximum discount of 0.3 on list price 10 gives a minimum net
                // price of 7.
                rule.NetPriceMin = (1.0m - rule.discount_override_max__v.Value) * listPriceRule.list_price__v;
            } else {
                // set discount override max
                if (rule.net_price_min__v.HasValue && listPriceRule.list_price__v != 0m)
                    rule.DiscountOverrideMax = (listPriceRule.list_price__v - rule.net_price_min__v.Value) / listPriceRule.list_price__v;
            }
        }

        /// <summary>
        /// Explains the rules currently loaded.
        /// </summary>
        /// <returns>The explain.</returns>
        internal string Explain() {
            // Builds a readable dump of the order and the loaded rules, one rule per line by
            // section; CrossProductRules and ChainProductRules must already be set.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Rules for Order: \n");
            sb.AppendLine(_order.ToString());

            sb.AppendLine("\nList Prices:");
            foreach (var rule in _listPrices.Values) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nFree Goods:");
            foreach (var rule in _listFreeGoodsOnProducts) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nProduct Discounts:");
            foreach (var rule in _qtyDiscountOnProducts) {
                sb.AppendLine(rule.ToString());
            }
            foreach (var rule in _listDiscountOnProducts) {
                sb.AppendLine(rule.ToString());
            }

            sb.Append("\nProduct Limit Rules:");
            foreach (var rule in _limitsOnProducts) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nBrand Discounts:");
            foreach (var rule in _qtyDiscountOnBrands) {
                sb.AppendLine(rule.ToString());
            }
            foreach (var rule in _listDiscountOnBrands) {
                sb.AppendLine(rule.ToString());
            }
            foreach (var rule in _netDiscountOnBrands) {
                sb.AppendLine(rule.ToString());
            }

            sb.Append("\nBrand Limit Rules:");
            foreach (var rule in _limitsOnBrands) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nGroup Discounts:");
            foreach (var rule in _qtyDiscountOnGroups) {
                sb.AppendLine(rule.ToString());
            }
            foreach (var rule in _listDiscountOnGroups) {
                sb.AppendLine(rule.ToString());
            }
            foreach (var rule in _netDiscountOnGroups) {
                sb.AppendLine(rule.ToString());
            }

            sb.Append("\nGroup Limit Rules:");
            foreach (var rule in _limitsOnGroups) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nOrder Discounts:");
            foreach (var rule in _qtyDiscountOnOrder) {
                sb.AppendLine(rule.ToString());
            }
            foreach (var rule in _listDiscountOnOrder) {
                sb.AppendLine(rule.ToString());
            }
            foreach (var rule in _netDiscountOnOrder) {
                sb.AppendLine(rule.ToString());
            }

            sb.Append("\nOrder Limit Rules:");
            foreach (var rule in _limitsOnOrder) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nCross Product Rebates:");
            // A chain rule stored under several keys is printed once per key.
            foreach (var rules in CrossProductRules.Values) {
                foreach (var rule in rules) {
                    sb.AppendLine(rule.ToString());
                }
            }

            sb.AppendLine("\nChain Rules:");
            foreach (var rules in ChainProductRules.Values) {
                foreach (var rule in rules) {
                    sb.AppendLine(rule.ToString());
                }
            }

            sb.AppendLine("\nProduct Payment Rules:");
            foreach (var rule in _paymentTermOnProducts) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nBrand Payment Rules:");
            foreach (var rule in _paymentTermOnBrands) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nGroup Payment Rules:");
            foreach (var rule in _paymentTermOnGroups) {
                sb.AppendLine(rule.ToString());
            }

            sb.AppendLine("\nOrder Payment Rules:");
            foreach (var rule in _paymentTermOnOrder) {
                sb.AppendLine(rule.ToString());
            }

            return sb.ToString();
        }

        // Cross product rules that produce a $0 price are currently not allowed
        internal bool HasCrossProductFreeGoodsOnNetValue(string prd) {
            // Cross-product lookup is by comparison product, so prd is the product being measured.
            List<OrderRule> rules = null;
            if (CrossProductRules.TryGetValue(prd, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.NetValue && x.RuleType == PricingRuleType.free_goods_rule__v);
            }

            return false;
        }

        // Chain product rules that produce a $0 price are currently not allowed
        internal bool HasChainFreeGoodsOnNetValue(string prd) {
            // Chain lookup matches the rule's own product or any of its sub-rule products.
            List<OrderRule> rules = null;
            if (ChainProductRules.TryGetValue(prd, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.NetValue && x.RuleType == PricingRuleType.free_goods_rule__v);
            }

            return false;
        }

        internal bool HasQtyRuleOnBrand(string id) {
            // The id is a brand's product id. Discounts, quantity limits and quantity payment
            // terms are checked in turn, then the cross-product and chain maps.
            if (_qtyDiscountOnBrands.Exists(x => x.product__v == id))
                return true;

            if (_limitsOnBrands.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.Quantity))
                return true;

            if (_paymentTermOnBrands.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.Quantity))
                return true;

            // When the id has a cross-product entry, that entry alone decides the answer and the
            // chain map is not consulted.
            List<OrderRule> rules = null;
            if (CrossProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.Quantity);
            }

            if (ChainProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.Quantity);
            }

            return false;
        }

        /// <summary>
        /// Same order of checks as HasQtyRuleOnBrand, for list value rules.
        /// </summary>
        internal bool HasListAmtRuleOnBrand(string id) {
            if (_listDiscountOnBrands.Exists(x => x.product__v == id))
                return true;

            if (_limitsOnBrands.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.ListValue))
                return true;

            if (_paymentTermOnBrands.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.ListValue))
                return true;

            List<OrderRule> rules = null;
            if (CrossProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.ListValue);
            }

            if (ChainProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.ListValue);
            }

            return false;
        }

        internal bool HasNetAmtRuleOnBrand(string id) {
            // Net value checks look only at discounts, limits and payment terms, not at the
            // cross-product or chain maps.
            return _netDiscountOnBrands.Exists(x => x.product__v == id) ||
                _limitsOnBrands.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.NetValue) ||
                _paymentTermOnBrands.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.NetValue);
        }

        internal bool HasNetAmtPaymentOnBrand(string id) {
            // Only net value payment terms for the brand are considered.
            return _paymentTermOnBrands.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.NetValue);
        }

        internal bool HasQtyRuleOnGroup(string id) {
            // Same checks as HasQtyRuleOnBrand, against the group lists.
            if (_qtyDiscountOnGroups.Exists(x => x.product__v == id))
                return true;

            if (_limitsOnGroups.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.Quantity))
                return true;

            if (_paymentTermOnGroups.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.Quantity))
                return true;

            List<OrderRule> rules = null;
            if (CrossProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.Quantity);
            }

            if (ChainProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.Quantity);
            }

            return false;
        }

        internal bool HasListAmtRuleOnGroup(string id) {
            // Same checks as HasListAmtRuleOnBrand, against the group lists.
            if (_listDiscountOnGroups.Exists(x => x.product__v == id))
                return true;

            if (_limitsOnGroups.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.ListValue))
                return true;

            if (_paymentTermOnGroups.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.ListValue))
                return true;

            List<OrderRule> rules = null;
            if (CrossProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.ListValue);
            }

            if (ChainProductRules.TryGetValue(id, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.ListValue);
            }

            return false;
        }

        internal bool HasNetAmtRuleOnGroup(string id) {
            // Group counterpart of HasNetAmtRuleOnBrand.
            return _netDiscountOnGroups.Exists(x => x.product__v == id) ||
                _limitsOnGroups.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.NetValue) ||
                _paymentTermOnGroups.Exists(x =>
                x.product__v == id &&
                x.ComparisonType == ComparisonType.NetValue);
        }

        internal bool HasQtyRulesOnOrder() {
            // Backs HasOrderQtyRules: true when any order-level discount, limit or payment term
            // compares on quantity.
            if (_qtyDiscountOnOrder.Count > 0) {
                return true;
            }

            if (_limitsOnOrder.Exists(x =>
                    x.ComparisonType == ComparisonType.Quantity)) {
                return true;
            }

            // Delivery limits count only when the order itself is a delivery order.
            if (_order.Order.delivery_order__v) {
                if (_limitsOnDelivery.Exists(x =>
                        x.ComparisonType == ComparisonType.Quantity)) {
                    return true;
                }
            }

            if (_paymentTermOnOrder.Exists(x =>
                    x.ComparisonType == ComparisonType.Quantity)) {
                return true;
            }

            // Order Cross/Chains will not have a reference to the order product in the dictationay.
            List<OrderRule> rules = null;
            // The empty-string key holds rules with no product; if the cross-product map has that
            // key, the chain map is not checked.
            if (CrossProductRules.TryGetValue(string.Empty, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.Quantity);
            }

            if (ChainProductRules.TryGetValue(string.Empty, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.Quantity);
            }

            return false;
        }

        internal bool HasListAmtRulesOnOrder() {
            // Backs HasOrderListAmtRules, with the same checks for list value rules.
            if (_listDiscountOnOrder.Count > 0) {
                return true;
            }

            if (_limitsOnOrder.Exists(x =>
                    x.ComparisonType == ComparisonType.ListValue)) {
                return true;
            }

            if (_order.Order.delivery_order__v) {
                if (_limitsOnDelivery.Exists(x =>
                        x.ComparisonType == ComparisonType.ListValue)) {
                    return true;
                }
            }

            if (_paymentTermOnOrder.Exists(x =>
                    x.ComparisonType == ComparisonType.ListValue)) {
                return true;
            }

            // Order Cross/Chains will not have a reference to the order product in the dictationay.
            List<OrderRule> rules = null;
            if (CrossProductRules.TryGetValue(string.Empty, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.ListValue);
            }

            if (ChainProductRules.TryGetValue(string.Empty, out rules)) {
                return rules.Exists(x => x.ComparisonType == ComparisonType.ListValue);
            }

            return false;
        }


        internal bool HasNetAmtRulesOnOrder() {
            // Backs HasOrderNetAmtRules; unlike the quantity and list value checks, it does not
            // look at the cross-product or chain maps.
            if (_netDiscountOnOrder.Count > 0)
                return true;
            if (_limitsOnOrder.Exists(x =>
                    x.ComparisonType == ComparisonType.NetValue))
                return true;
            if (_order.Order.delivery_order__v) {
                if (_limitsOnDelivery.Exists(x =>
                        x.ComparisonType == ComparisonType.NetValue))
                    return true;
            }
            if (_paymentTermOnOrder.Exists(x =>
                    x.ComparisonType == ComparisonType.NetValue))
                return true;
            return false;
        }

        /// <summary>
        /// Selects which of the six delivery discount lists GetDeliveryDiscountRule searches, by
        /// level and by whether the rule compares quantity or list amount.
        /// </summary>
        public enum DeliveryDiscountRuleType {
            ProductQuantity,
            ProductListAmt,
            BrandQuantity,
            BrandListAmt,
            GroupQuantity,
            GroupListAmt,
        }
    }
}
