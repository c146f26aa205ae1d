/*
 * Loads account plan records through a data service and finds the active plans linked to one call
 * account or to a set of accounts. For a single account, plan ids come from action items walked up
 * a configured parent chain, from key stakeholder rows and from account tactic rows. One final
 * query then takes active plans whose account matches or whose id is in that set. Single-account
 * results are kept in a static cache keyed by account id until Clear runs. Most queries append a
 * template-exclusion predicate, and single account ids have quotes doubled before they go into a
 * where clause.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Repository
{
    class RepoAccountPlans
    {
        /// <summary>
        /// Static cache shared by all callers and kept until Clear runs. A hit returns the same
        /// list instance, so a caller that changes the list also changes what later calls receive.
        /// </summary>
        static readonly Dictionary<string, List<MAccountPlan>> CallAccountPlansRelatedToAccount = new Dictionary<string, List<MAccountPlan>>();

        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted literal, for example a'b
        /// becomes a''b. A null value stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// After this call, the next GetAccountPlansRelatedToCallAccount for any account runs its
        /// queries again.
        /// </summary>
        public static void Clear()
        {
            CallAccountPlansRelatedToAccount.Clear();
        }
        /// <summary>
        /// Reads every non-template plan with a fixed field list, casts each record with as, and
        /// sorts the list with its default comparer. The sort order therefore comes from the
        /// element type's own comparison.
        /// </summary>
        public static List<MAccountPlan> getAccountPlans()
        {
            List<MAccountPlan> ret = new List<MAccountPlan>();

            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "account_plan__v";
            query.SelectFields = new HashSet<string>
            {
                "id",
                "name__v",
                "description__v",
                "account_plan_status__v",
                "active__v",
                "percent_complete__v",
                "progress__v",
                "plan_tactic_progress__v",
                "account__v"
            };
            // This is the only filter, so both active and inactive plans are returned.
            query.WhereClause = TemplateExclusionQuery.NotTemplatePredicate("account_plan__v");
            query.Execute();

            foreach (var sObject in query.GetSObjects())
            {
                var item = sObject as MAccountPlan;
                ret.Add(item);
            }
            ret.Sort();
            return ret;
        }


        public static MAccountPlan GetAccountPlanById(string accountPlanId)
        {
            return DataServiceUtils.GetObjectFromId("account_plan__v", accountPlanId) as MAccountPlan;
        }

        /// <summary>
        /// Returns active, non-template plans for one account, ordered by name. The empty list
        /// returned for a missing id is not cached.
        /// </summary>
        public static List<MAccountPlan> GetAccountPlansRelatedToCallAccount(string accountId)
        {
            if (accountId.IsNothing())
            {
                return new List<MAccountPlan>();
            }

            //getting the previous result.
            if (CallAccountPlansRelatedToAccount.TryGetValue(accountId,out var previousItemList) == true)
            {
                return previousItemList;
            }


            HashSet<string> accountPlanIds = new HashSet<string>();

            accountPlanIds.UnionWith(GetHierarchyRelatedAccountPlanIdsFromCallAccount(accountId));
            // Because both sources feed one set, an id found through both the hierarchy and a
            // stakeholder or tactic appears only once.
            accountPlanIds.UnionWith(GetFieldRelatedAccountPlanIdsFromCallAccount(accountId));

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName   = "account_plan__v";
            dataService.SelectFields = MetadataProvider.GetQueryFields(dataService.ObjectName);
            dataService.ResultType   = typeof(MAccountPlan);

            var safeAccountId = EscapeLiteral(accountId);
            var whereClause = "active__v = 'true'";
            // With related ids, a plan matches on its account or on its id. With none, the clause
            // becomes active__v = 'true' AND account__v = '<id>' plus the template clause.
            var accpids = accountPlanIds.ToCommaSeperated();
            if (accpids.IsSomething() == true)
            {
                whereClause += $" AND (account__v = '{safeAccountId}' OR id in {accpids})";
            }
            else
            {
                whereClause += $" AND account__v = '{safeAccountId}'";
            }

            whereClause += TemplateExclusionQuery.AndNotTemplateClause(dataService.ObjectName);

            dataService.WhereClause = whereClause;
            dataService.OrderByClause = "ORDER BY name__v ASC";
            dataService.Execute();

            // Stores and returns in one expression. OfType drops any record that is not an
            // MAccountPlan.
            return CallAccountPlansRelatedToAccount[accountId] = dataService.GetSObjects().OfType<MAccountPlan>().ToList();
        }

        /// <summary>
        /// Returns an empty set when the id is empty, when no hierarchy is configured, or when
        /// action_item__v has no account__v field. Otherwise it collects plan ids reached from this
        /// account's action items.
        /// </summary>
        private static HashSet<string> GetHierarchyRelatedAccountPlanIdsFromCallAccount(string accountId)
        {
            // The settings are read before the id check, so this lookup runs even for an empty id.
            var accPlanHierarchy = ServiceLocator.Current.GetInstance<ITortenexSettingsProvider>().AccountPlanObjectHierarchy.ToList();

            if (accountId.IsNothing())
            {
                return new HashSet<string>();
            }

            if (accPlanHierarchy.Count == 0)
            {
                return new HashSet<string>();
            }

            if (MetadataProvider.GetFieldDefn("action_item__v", "account__v") is not Field accountField)
            {
                return new HashSet<string>();
            }

            var dataServiceActionItem = DataServiceFactory.GetInstance();

            dataServiceActionItem.ObjectName = "action_item__v";
            dataServiceActionItem.WhereClause = $"account__v = '{EscapeLiteral(accountId)}'" + TemplateExclusionQuery.AndNotTemplateClause(dataServiceActionItem.ObjectName);
            dataServiceActionItem.SelectFields = new HashSet<string>
            {
                "account_plan__v"
            };

            var dataService = dataServiceActionItem;

            var dataServiceForParent = DataServiceFactory.GetInstance();

            // The list is walked back to front. Its last entry is joined directly onto
            // action_item__v, and its first entry becomes the outermost parent.
            accPlanHierarchy.Reverse();

            bool isAccountPlanHierarchy = true;
            foreach (var hierarchyItem in accPlanHierarchy)
            {
                dataServiceForParent = DataServiceFactory.GetInstance();
                dataServiceForParent.ObjectName = hierarchyItem.Item2.ReferenceTo;
                // Intermediate parents select no fields and serve only as links. Each one still
                // gets the template predicate.
                dataServiceForParent.SelectFields = new HashSet<string>();
                dataServiceForParent.WhereClause = TemplateExclusionQuery.NotTemplatePredicate(dataServiceForParent.ObjectName);

                // Each parent hangs off the previous service by its outbound relationship name.
                // Example: reversed entries [B, A] give action_item via B to object X, then X via
                // A to account_plan__v.
                dataService.AddParent(hierarchyItem.Item2.RelationshipOutboundName, dataServiceForParent);
                dataService = dataServiceForParent;
            }

            // Only when the outermost parent is account_plan__v does it request id. That gives the
            // ids read later.
            if (dataServiceForParent.ObjectName == "account_plan__v")
            {
                dataServiceForParent.SelectFields = new HashSet<string>
                {
                    "id"
                };
            }

            // A single execution on the root action item query returns the nested parent records
            // as well.
            dataServiceActionItem.Execute();

            var datas = dataServiceActionItem.GetSObjects();

            HashSet<string> accountPlanIds = new HashSet<string>();

            if (isAccountPlanHierarchy)
            {
                var parents = datas;

                // Aggregate steps each record up one level per entry, in the same reversed order,
                // and drops nulls at every level. The ids of the records left at the last level
                // are added.
                accountPlanIds.UnionWith(accPlanHierarchy.Aggregate(parents, (current, hierarchyItem) => current.Select(x => x?.GetParent(hierarchyItem.Item2.RelationshipOutboundName)).Where(x => x != null).ToList()).Select(x => x.id));
            }

            if (MetadataProvider.GetFieldDefn("action_item__v", "account_plan__v") is Field accountPlanField)
            {
                // When the direct account_plan__v lookup exists on action items, its values are
                // added too.
                accountPlanIds.UnionWith(datas.OfType<MActionItem>().Select(x => x.account_plan__v));
            }

            return accountPlanIds;
        }

        /// <summary>
        /// Adds plan ids from key stakeholder rows whose key_stakeholder__v is the account and from
        /// account tactic rows whose account__v is the account. Each source is queried only if its
        /// object and both fields are described.
        /// </summary>
        private static HashSet<string> GetFieldRelatedAccountPlanIdsFromCallAccount(string accountId)
        {
            if (accountId.IsNothing())
            {
                return new HashSet<string>();
            }

            HashSet<string> accountPlanIds = new HashSet<string>();

            var keyStakeholderDesribeResult = MetadataProvider.GetDescribeObjectResult("key_stakeholder__v");
            var keyStakeholderAccountField = MetadataProvider.GetFieldDefn("key_stakeholder__v", "key_stakeholder__v");
            var keyStakeholderAccountPlanField = MetadataProvider.GetFieldDefn("key_stakeholder__v", "account_plan__v");

            //key stakeholder
            if (keyStakeholderDesribeResult is not null && keyStakeholderAccountField is not null && keyStakeholderAccountPlanField is not null)
            {
                var dataServiceKeyStakeholder = DataServiceFactory.GetInstance();
                dataServiceKeyStakeholder.ObjectName = "key_stakeholder__v";
                dataServiceKeyStakeholder.SelectFields = new HashSet<string>()
                {
                    "account_plan__v"
                };
                // This stakeholder query adds no template-exclusion clause, unlike the tactic
                // query below.
                dataServiceKeyStakeholder.WhereClause = "key_stakeholder__v = '" + EscapeLiteral(accountId) + "'";
                dataServiceKeyStakeholder.ResultType = typeof(MKeyStakeholder);
                dataServiceKeyStakeholder.Execute();

                var accountPlanRelatedKeyStakeholderAccountPlanIds = dataServiceKeyStakeholder.GetSObjects().OfType<MKeyStakeholder>().Select(x => x.account_plan__v).ToHashSet();
                accountPlanIds.UnionWith(accountPlanRelatedKeyStakeholderAccountPlanIds);
            }

            var accountTacticDesribeResult = MetadataProvider.GetDescribeObjectResult("account_tactic__v");
            var accountTacticAccountField = MetadataProvider.GetFieldDefn("account_tactic__v", "account__v");
            var accountTacticAccountPlanField = MetadataProvider.GetFieldDefn("account_tactic__v", "account_plan__v");

            //plan tactic
            if (accountTacticDesribeResult is not null && accountTacticAccountField is not null && accountTacticAccountPlanField is not null)
            {
                var dataServiceAccountTactic = DataServiceFactory.GetInstance();
                dataServiceAccountTactic.ObjectName = "account_tactic__v";
                dataServiceAccountTactic.SelectFields = new HashSet<string>()
                {
                    "account_plan__v"
                };
                dataServiceAccountTactic.WhereClause = "account__v = '" + EscapeLiteral(accountId) + "'" + TemplateExclusionQuery.AndNotTemplateClause(dataServiceAccountTactic.ObjectName);
                dataServiceAccountTactic.ResultType = typeof(MAccountTactic);
                dataServiceAccountTactic.Execute();

                var accountPlanAccountPlanAccountTacticIds = dataServiceAccountTactic.GetSObjects().OfType<MAccountTactic>().Select(x => x.account_plan__v).ToHashSet();
                accountPlanIds.UnionWith(accountPlanAccountPlanAccountTacticIds);
            }

            return accountPlanIds;
        }

        /// <summary>
        /// Works like the single-account method for a set of accounts, but results are not cached
        /// and no order is set. Only key stakeholders add extra ids here; hierarchy and tactics are
        /// not used.
        /// </summary>
        public static List<MAccountPlan> GetAccountPlansAssociatedWithAccounts(ISet<string> associatedAccounts)
        {
            // An empty set returns before any query runs.
            if (associatedAccounts.Count == 0)
            {
                return new List<MAccountPlan>();
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "account_plan__v";
            dataService.SelectFields = MetadataProvider.GetQueryFields(dataService.ObjectName);
            dataService.ResultType = typeof(MAccountPlan);

            // The same joined account list is used in both the stakeholder query and the final
            // where clause.
            var accoutsPredicate = associatedAccounts.ToCommaSeperated();
            var whereClause = "active__v = 'true'";

            var keyStakeholderDesribeResult = MetadataProvider.GetDescribeObjectResult("key_stakeholder__v");
            var keyStakeholderAccountField = MetadataProvider.GetFieldDefn("key_stakeholder__v", "key_stakeholder__v");
            var keyStakeholderAccountPlanField = MetadataProvider.GetFieldDefn("key_stakeholder__v", "account_plan__v");

            string accountPlanIdsPredicate = string.Empty;
            //key stakeholder
            if (keyStakeholderDesribeResult is not null && keyStakeholderAccountField is not null && keyStakeholderAccountPlanField is not null)
            {
                var dataServiceKeyStakeholder = DataServiceFactory.GetInstance();
                dataServiceKeyStakeholder.ObjectName = "key_stakeholder__v";
                dataServiceKeyStakeholder.SelectFields = new HashSet<string>()
                {
                    "key_stakeholder__v",
                    "account_plan__v"
                };
                dataServiceKeyStakeholder.WhereClause = "key_stakeholder__v in " + accoutsPredicate;
                dataServiceKeyStakeholder.ResultType = typeof(MKeyStakeholder);
                dataServiceKeyStakeholder.Execute();

                var accountPlanIds = dataServiceKeyStakeholder.GetSObjects().OfType<MKeyStakeholder>().Select(x => x.account_plan__v).ToHashSet();
                // Stays empty when the stakeholder metadata is missing or no rows match. In that
                // case the else branch below filters on account alone.
                accountPlanIdsPredicate = accountPlanIds.ToCommaSeperated();
            }

            if (accountPlanIdsPredicate.IsSomething() == true)
            {
                whereClause += $" AND (account__v in {accoutsPredicate} OR id in {accountPlanIdsPredicate})";
            }
            else
            {
                whereClause += $" AND account__v in {accoutsPredicate}";
            }

            whereClause += TemplateExclusionQuery.AndNotTemplateClause(dataService.ObjectName);

            dataService.WhereClause = whereClause;
            dataService.Execute();

            // OfType keeps only MAccountPlan records. Order is whatever the data service returns.
            return dataService.GetSObjects().OfType<MAccountPlan>().ToList();
        }
    }
}
