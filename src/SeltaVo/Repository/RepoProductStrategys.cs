/*
 * Loads and caches product plans with their strategies and tactics, and queries account tactics
 * for account plans. Strategy lists are cached per product key and tactic lists per strategy id,
 * in static dictionaries that Clear empties. Account tactics are queried on every call. The
 * single-item getters search the list methods' results by id.
 */
namespace SeltaVo.Repository
{
    using CommonServiceLocator;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tortenex.CrmDesktop.Common.Extensions;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using SeltaVo.Metadata;
    using SeltaVo.Model;

    public class RepoProductStrategys
    {
        /// <summary>
        /// Keyed by product key. Each entry is added before its query runs and holds the flattened
        /// plan and strategy rows.
        /// </summary>
        private static Dictionary<string, List<MProductStrategy>> _productStrategies = new Dictionary<string, List<MProductStrategy>>();

        /// <summary>
        /// Returns null for an empty key. Otherwise returns a flat list in which each plan with
        /// active strategies appears as a group row followed by its sorted strategy rows. Plans
        /// without strategies are left out.
        /// </summary>
        public static IList<MProductStrategy> GetProductStrategies(string prodKey)
        {
            if (string.IsNullOrEmpty(prodKey))
            {
                return null;
            }

            List<MProductStrategy> productStrategies = null;
            if (!_productStrategies.TryGetValue(prodKey, out productStrategies))
            {
                productStrategies = new List<MProductStrategy>();
                // The empty list is cached before querying, so later calls with this key reuse
                // this same list, including when the query below fails.
                _productStrategies.Add(prodKey, productStrategies);

                // A key with one part is a product id on its own. With two or more parts, the
                // first is the group id and the second the product id, and any further parts are
                // ignored. For example, G1, separator, P1 gives group G1 and product P1.
                string[] parts = prodKey.Split(MProduct.KeySeparator);
                string productId = null;
                string groupId = null;
                if (parts.Length == 1)
                {
                    productId = parts[0];
                }
                else
                {
                    groupId = parts[0];
                    productId = parts[1];
                }

                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "product_plan__v";
                dataService.SelectFields = new HashSet<string>();
                dataService.SelectFields.Add("id");
                dataService.SelectFields.Add("name__v");
                dataService.SelectFields.Add("product__v");
                dataService.SelectFields.Add("detail_group__v");

                IDataService parentService = DataServiceFactory.GetInstance();
                parentService.SelectFields = new HashSet<string>();
                parentService.SelectFields.Add("id");
                parentService.SelectFields.Add("name__v");
                parentService.ObjectName = "product_strategy__v";
                // The child service keeps only active strategies, while the main where clause
                // below filters plans by product and by the plan's own active flag.
                parentService.WhereClause = "active__v = 'true'";
                dataService.AddChild("product_strategy__vr", parentService);

                // The group is not part of the query; plans are filtered by group after they are
                // loaded.
                dataService.WhereClause = $"product__v = '{productId}' and active__v = 'true'";
                dataService.Execute();

                IList<SObject> objects = dataService.GetSObjects();
                if (objects.Count > 0)
                {
                    List<SObject> products = objects.ToList();
                    // Plans are sorted by name, so their group rows appear in name order.
                    products.Sort(new Comparison<SObject>(SObject.CompareByName));
                    foreach (SObject product in products)
                    {
                        var currGroup = product.GetValue("detail_group__v") == null ? string.Empty : product.GetValue("detail_group__v") as string;

                        // Only process further if the product group matches what the caller was looking for
                        if (string.IsNullOrEmpty(groupId) || currGroup == groupId)
                        {
                            var currProd = product.GetValue("product__v") == null ? string.Empty : product.GetValue("product__v") as string;

                            MProductStrategy parent = new MProductStrategy();
                            parent.name__v = product.name__v;
                            parent.id = product.id;
                            parent.PlanName = product.name__v;
                            parent.detail_group__v = currGroup;
                            parent.product__v = currProd;
                            // The plan row is flagged as a group and carries the plan's id and
                            // name. Its strategy rows share its plan name, group and product.
                            parent.IsGroup = true;

                            List<MProductStrategy> children = new List<MProductStrategy>();
                            foreach (SObject child in product.GetChild("product_strategy__vr"))
                            {
                                MProductStrategy mobChild = new MProductStrategy();
                                mobChild.name__v = child.name__v;
                                mobChild.id = child.id;
                                mobChild.PlanName = product.name__v;
                                mobChild.detail_group__v = currGroup;
                                mobChild.product__v = currProd;
                                children.Add(mobChild);
                            }

                            if (children.Count > 0)
                            {
                                // Strategies are sorted with their default comparer and appended
                                // directly after their plan row.
                                children.Sort();
                                productStrategies.Add(parent);
                                productStrategies.AddRange(children);
                            }
                        }
                    }
                }
            }

            return productStrategies;
        }

        /// <summary>
        /// prodKey must be non-empty, because GetProductStrategies returns null for an empty key.
        /// </summary>
        public static MProductStrategy GetProductStrategy(string prodKey, string Id)
        {
            return GetProductStrategies(prodKey).FirstOrDefault(x => x.id == Id);
        }

        public static void Clear()
        {
            _productStrategies.Clear();
            _productTactics.Clear();
        }

        private static Dictionary<string, List<SObject>> _productTactics = new Dictionary<string, List<SObject>>();

        /// <summary>
        /// Returns a strategy's active tactics sorted by name, cached per strategy id. As with
        /// strategies, the list is cached before the query runs.
        /// </summary>
        public static IList<SObject> GetProductTactics(string psId)
        {
            List<SObject> productTactics = null;
            if (!_productTactics.TryGetValue(psId, out productTactics))
            {
                productTactics = new List<SObject>();
                _productTactics.Add(psId, productTactics);

                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "product_tactic__v";
                dataService.WhereClause = "product_strategy__v = '" + psId + "' and active__v = 'true'";
                dataService.Execute();

                foreach (SObject data in dataService.GetSObjects())
                {
                    productTactics.Add(data);
                }
                productTactics.Sort(new Comparison<SObject>(SObject.CompareByName));
            }

            return productTactics;
        }

        public static SObject GetProductTactic(string psId, string Id)
        {
            return GetProductTactics(psId).FirstOrDefault(x => x.id == Id);
        }

        /// <summary>
        /// Builds the filter from the account plan, optionally narrows it by account and to active
        /// tactics, and appends the shared template exclusion clause. The results are sorted by
        /// name and not cached.
        /// </summary>
        internal static IList<SObject> GetAccountTactics(string accountPlanId, string accountId = null, bool checkIfActive = false)
        {
            List<SObject> accountTactics = new List<SObject>();

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "account_tactic__v";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("account_plan__v = '" + accountPlanId + "'");
            if (accountId != null)
            {
                sb.Append(" and account__v = '" + accountId + "'");
            }
            if (checkIfActive)
            {
                sb.Append("and status__v = 'active__v'");
            }

            sb.Append(TemplateExclusionQuery.AndNotTemplateClause("account_tactic__v"));

            dataService.WhereClause = sb.ToString();

            dataService.Execute();

            foreach (SObject data in dataService.GetSObjects())
            {
                accountTactics.Add(data);
            }

            accountTactics.Sort(new Comparison<SObject>(SObject.CompareByName));

            return accountTactics;
        }

        /// <summary>
        /// Only the account plan filter is used here, so the tactic is searched among all accounts'
        /// tactics in that plan, with no active-status check.
        /// </summary>
        public static SObject GetAccountTactic(string accountPlanId, string id)
        {
            return GetAccountTactics(accountPlanId).FirstOrDefault(x => x.id == id);
        }

        /// <summary>
        /// Loads one account tactic directly by its id, without the plan filter.
        /// </summary>
        public static SObject GetAccountTacticById(string id)
        {
            return DataServiceUtils.GetObjectFromId("account_tactic__v", id);
        }
    }
}
