/*
 * Loads the pricing rules that apply to an order from the local data service. Both entry points
 * build a rule-type condition and call GetPricingRules. That method builds one where clause from
 * the order's products, date, campaign, price book, account, account group, currency and contract.
 * It then initialises each returned rule against the order and keeps it only if it is valid and
 * its products resolve from the order. The catalog variant keeps list price rules, plus limit
 * rules whose minimum and maximum quantity are equal, and sorts them by cluster. The discount
 * variant keeps every rule type except list price rules.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Utils;
using System.Globalization;
using CommonServiceLocator;

namespace SeltaVo.Repository.OrderManagement
{
    internal class RepoPricingRules
    {
        /// <summary>
        /// Resolved through the service locator on every access.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Passing true limits the rules to products already in the order's product list.
        /// </summary>
        internal static List<OrderRule> GetRulesForOrderProductCatalog(VMOrder order)
        {
            StringBuilder extra = new StringBuilder();
            ObjectType listPriceRuleType = MetadataProvider.GetObjectTypeByApiName(MPricingRule.ListPriceRuleObjTypeApiName, MPricingRule.PricingRuleApiName);
            if (listPriceRuleType != null)
            {
                // When both rule types exist, the extra clause reads type = list or (type = limit
                // and max = min and product-quantity comparison), which GetPricingRules
                // parenthesises before anding it on.
                extra.Append($"{MPricingRule.FieldObjectType} = '{listPriceRuleType.id}'");
            }
            ObjectType limitRuleType = MetadataProvider.GetObjectTypeByApiName(MPricingRule.LimitRuleObjTypeApiName, MPricingRule.PricingRuleApiName);
            if (limitRuleType != null)
            {
                extra.Append($"or ({MPricingRule.FieldObjectType} = '{limitRuleType.id}' and quantity_max__v = quantity_min__v and comparison_type__v = 'product_quantity__v')");
            }
            List<OrderRule> rules = GetPricingRules(order, extra.ToString(), true);
            // Sorted in place with OrderRule.CompareByCluster before the loop below runs.
            rules.Sort(OrderRule.CompareByCluster);
            foreach (OrderRule rule in rules)
            {
                if (rule.Product != null)
                {
                    // Clears the default order count on each resolved product of the returned
                    // rules.
                    rule.Product.DefaultOrderCount = null;
                }
            }
            return rules;
        }

        /// <summary>
        /// If metadata has no list price object type, no type condition is added and all rule types
        /// pass.
        /// </summary>
        internal static List<OrderRule> GetDiscountPricingRules(VMOrder order)
        {
            StringBuilder extra = new StringBuilder();
            ObjectType listPriceRuleType = MetadataProvider.GetObjectTypeByApiName(MPricingRule.ListPriceRuleObjTypeApiName, MPricingRule.PricingRuleApiName);
            if (listPriceRuleType != null)
            {
                extra.Append($"{MPricingRule.FieldObjectType} != '{listPriceRuleType.id}'");
            }
            return GetPricingRules(order, extra.ToString(), false);
        }

        /// <summary>
        /// Looks the id up in the order's products first, then brand products, then group products.
        /// A brand or group match is wrapped in a new OrderProduct holding only the product; null
        /// means the id is in none of them.
        /// </summary>
        private static OrderProduct GetOrderProductFromId(VMOrder order, string id)
        {
            OrderProduct orderProduct = null;
            order.Products.TryGetValue(id, out orderProduct);
            if (orderProduct == null)
            {
                MProduct brandProduct = order.BrandProducts.FirstOrDefault(x => x.id == id);
                if (brandProduct != null)
                {
                    orderProduct = new OrderProduct() { Product = brandProduct };
                }
            }
            if (orderProduct == null)
            {
                GroupProduct groupProduct = order.GroupProducts.FirstOrDefault(x => x.Product.id == id);
                if (groupProduct != null)
                {
                    orderProduct = new OrderProduct() { Product = groupProduct.Product };
                }
            }
            return orderProduct;
        }

        private static List<OrderRule> GetPricingRules(VMOrder order, string extra, bool forProductCatalog)
        {
            List<OrderRule> pricingRules = new List<OrderRule>();
            // An order with no account, order record, order date or order type gets no rules,
            // since the query below reads each of them.
            if (order.Account == null || order.Order == null || !order.Order.order_date__v.HasValue || order.OrderType == null)
            {
                return pricingRules;
            }
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = MPricingRule.ObjApiName;
            // Rows come back as OrderRule, which the loop below relies on when it casts each
            // SObject.
            ds.ResultType = typeof(OrderRule);
            ds.SelectFields = new HashSet<string>()
            {
                SObjNames.FieldID,
                SObjNames.FieldName,
                MPricingRule.FieldObjectType
            };
            // Every property declared directly on MPricingRule is selected by name, so those
            // property names must match fields of the pricing rule object.
            foreach (var prop in typeof(MPricingRule).GetTypeInfo().DeclaredProperties)
            {
                ds.SelectFields.Add(prop.Name);
            }

            HashSet<string> productIds = new HashSet<string>(order.Products.Keys);
            // Discount rules may also target brand or group products, and adding the empty id lets
            // rules with a blank product field match.
            if (!forProductCatalog)
            {
                productIds.UnionWith(order.BrandProducts.Select(x => x.id));
                productIds.UnionWith(order.GroupProducts.Select(x => x.Product.id));
                productIds.Add(string.Empty);
            }
            StringBuilder whereClause = new StringBuilder($"{MPricingRule.FieldProduct} in {productIds.ToCommaSeperated(true)}");
            string orderDate = LocalizationUtils.DateToString(order.Order.order_date__v.Value, CultureInfo.InvariantCulture);
            // A rule applies when it starts on or before the order date and has no end date or
            // ends on or after it; dates are compared as invariant-culture strings.
            whereClause.Append($" and {MPricingRule.FieldStartDate} <= '{orderDate}' and " +
                $"({MPricingRule.FieldEndDate} = '' or {MPricingRule.FieldEndDate} >= '{orderDate}')");

            // A campaign-bound order sees only that campaign's rules. An order with an unbound
            // campaign also sees rules without a campaign. An order with no campaign sees only
            // rules without one.
            if (order.OrderCampaign.order_campaign_bound__v)
            {
                whereClause.Append($" and {MPricingRule.OrderCampaignApiName} = '{order.OrderCampaign.id}'");
            }
            else if (order.OrderCampaign.id != string.Empty)
            {
                whereClause.Append($" and ({MPricingRule.OrderCampaignApiName} = '' or {MPricingRule.OrderCampaignApiName} = '{order.OrderCampaign.id}')");
            }
            else
            {
                whereClause.Append($" and {MPricingRule.OrderCampaignApiName} = ''");
            }

            MAccount account = order.Account.Account;

            // The price book filter applies only when the pricing rule object has a price book
            // field.
            if (MetadataProvider.GetFieldDefn(MPricingRule.ObjApiName, MPricingRule.FieldPriceBook) != null)
            {
                List<string> priceBookNames = new List<string>();
                // Rules are matched on price book name, not id, so the names are collected first.
                if (string.IsNullOrEmpty(order.Order.price_book__v))
                {
                    var pageConfig = order.DescrPageControl;
                    bool priceBookNotRequired = true;
                    // The first layout section that contains the price book field decides whether
                    // it is required; if no section has it, it counts as not required.
                    foreach (var section in pageConfig.VSections)
                    {
                        var fieldConfig = section.GetDescribeFieldConfig(MSObject.FieldPriceBook);
                        if (fieldConfig != null)
                        {
                            priceBookNotRequired = !fieldConfig.Required;
                            break;
                        }
                    }
                    if (priceBookNotRequired)
                    {
                        // With no price book selected and the field not required, the account's partner
                        // price books that match the order type are used as additional price books.
                        List<MAccountPartner> partnerPriceBooks = new List<MAccountPartner>();
                        // New and reset orders take price books from the account's partners; other
                        // orders use the order's active price books.
                        if (order.VMState == eObjectState.Create_New || order.VMState == eObjectState.Reset)
                        {
                            if (order.Account != null)
                            {
                                partnerPriceBooks = order.Account.PriceBookPartners;
                            }
                        }
                        else
                        {
                            partnerPriceBooks = order.ActivePriceBooks.ToList();
                        }

                        foreach (MAccountPartner priceBookPartner in partnerPriceBooks)
                        {
                            if (!string.IsNullOrEmpty(priceBookPartner.id))
                            {
                                // A partner with no order type applies to any order; otherwise its
                                // order type must equal the order type's API name.
                                if (string.IsNullOrEmpty(priceBookPartner.order_type__v) || priceBookPartner.order_type__v == order.OrderType.Api_Name__v)
                                {
                                    priceBookNames.Add(priceBookPartner.name__v);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The selected price book is loaded by id to read its name; if it is not
                    // found, no name is added and only rules without a price book pass.
                    var priceBook = DataServiceUtils.GetObjectFromId(MAccountPartner.ApiName, order.Order.price_book__v, new List<string>() { MAccountPartner.FieldName });
                    if (priceBook != null)
                    {
                        priceBookNames.Add(priceBook.name__v);
                    }
                }

                if (priceBookNames.Count > 0)
                {
                    whereClause.Append($" and ({MPricingRule.FieldPriceBook} = '' or {MPricingRule.FieldPriceBook} in {priceBookNames.ToCommaSeperated(false)})");
                }
                else
                {
                    whereClause.Append($" and {MPricingRule.FieldPriceBook} = ''");
                }
            }
            // Each of these filters is added only when its field exists on the pricing rule
            // object. A blank value on a rule acts as a wildcard for account, account group and
            // contract, but currency must match exactly.
            if (MetadataProvider.GetFieldDefn(MPricingRule.ObjApiName, MSObject.FieldAccount) != null)
            {
                whereClause.Append($" and ({MSObject.FieldAccount} = '' or {MSObject.FieldAccount} = '{account.id}')");
            }
            if (MetadataProvider.GetFieldDefn(MPricingRule.ObjApiName, MPricingRule.FieldAccountGroup) != null)
            {
                if (!string.IsNullOrEmpty(account.account_group__v))
                {
                    whereClause.Append($" and ({MPricingRule.FieldAccountGroup} = '' or {MPricingRule.FieldAccountGroup} = '{StringUtils.Escape(account.account_group__v)}')");
                }
                else
                {
                    whereClause.Append($" and {MPricingRule.FieldAccountGroup} = ''");
                }
            }
            if (MetadataProvider.GetFieldDefn(MPricingRule.ObjApiName, MPricingRule.FieldLocalCurrency) != null)
            {
                whereClause.Append($" and {MPricingRule.FieldLocalCurrency} = '{order.Order.local_currency__sys}'");
            }
            if (MetadataProvider.GetFieldDefn(MPricingRule.ObjApiName, MPricingRule.FieldContract) != null)
            {
                if (order.OrderContract.id == string.Empty)
                {
                    whereClause.Append($" and {MPricingRule.FieldContract}= ''");
                }
                else
                {
                    whereClause.Append($" and ({MPricingRule.FieldContract}= '' or {MPricingRule.FieldContract} = '{order.OrderContract.id}')");
                }
            }
            // The extra clause is parenthesised because the catalog clause contains or, which
            // would otherwise bind across the preceding and conditions.
            if (!string.IsNullOrEmpty(extra))
            {
                whereClause.Append($" and ({extra})");
            }
            ds.WhereClause = whereClause.ToString();
            ds.Execute(true);
            List<SObject> foundRules = ds.GetSObjects().ToList();
            foreach (OrderRule pr in foundRules)
            {
                // Each rule is initialised against the order before its validity is checked.
                pr.InitRule(order);
                if (!pr.Valid)
                {
                    continue;
                }

                // A rule whose product or comparison product is set but cannot be resolved from
                // the order is dropped.
                if (!string.IsNullOrEmpty(pr.product__v))
                {
                    pr.Product = GetOrderProductFromId(order, pr.product__v);
                    if (pr.Product == null)
                    {
                        continue;
                    }
                }

                if (!string.IsNullOrEmpty(pr.comparison_product__v))
                {
                    pr.ComparisonProduct = GetOrderProductFromId(order, pr.comparison_product__v);
                    if (pr.ComparisonProduct == null)
                    {
                        continue;
                    }
                }

                // A chain rule is dropped if any sub-rule names a product that cannot be resolved;
                // sub-rules with a blank product are left as they are.
                if (pr.chain_rule__v)
                {
                    bool foundProducts = true;
                    foreach (OrderSubRule subRule in pr.SubRules)
                    {
                        if (!string.IsNullOrEmpty(subRule.product__v))
                        {
                            subRule.Product = GetOrderProductFromId(order, subRule.product__v);

                            if (subRule.Product == null)
                            {
                                foundProducts = false;
                                break;
                            }
                        }
                    }
                    if (!foundProducts)
                    {
                        continue;
                    }
                }

                // These four rule types need a product, so one with a blank product field is
                // dropped. Continue here moves to the next rule, while break only leaves the
                // switch, so other types are kept even without a product.
                switch (pr.RuleType)
                {
                    case PricingRuleType.list_price_rule__v:
                    case PricingRuleType.product_discount__v:
                    case PricingRuleType.order_benefit__v:
                    case PricingRuleType.product_benefit__v:
                        {
                            if (pr.Product == null)
                            {
                                continue;
                            }
                            break;
                        }
                }
                pricingRules.Add(pr);
            }
            return pricingRules;
        }
    }
}
