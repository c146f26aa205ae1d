/*
 * Builds the list of action items shown for a call by combining items reached through each
 * associated account plan's configured object hierarchy with completed items already linked to the
 * call. GetCallAssociatedActionItems reads the hierarchy from settings and renames its first
 * relationship. It then runs one background query per account plan and waits for all of them. Next
 * it adds a direct query for the call's completed items, removes duplicates by id and filters the
 * result. Per-plan results are cached in a static dictionary keyed by account plan id under a
 * lock, and Clear empties that cache.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.Repository
{
    public static class RepoActionItems
    {
        #region Properties

        /// <summary>
        /// Resolved from the service locator on every access rather than held in a field.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Empties the per-plan cache; until this runs, GetActionItemsForAccountPlan returns the
        /// stored list for a plan id without querying again.
        /// </summary>
        public static void Clear()
        {
            lock (ActionItemsRelatedToAccountPlanLock)
            {
                ActionItemsRelatedToAccountPlan.Clear();
            }
        }

        public static List<VMCallActionItem> GetCallAssociatedActionItems(
            DateTime? callDate,
            ISet<string> associatedAccountPlanIds,
            ISet<string> associatedAccountIds,
            string callId,
            string callMobileId,
            string userId,
            bool showUncompletedActionItems)
        {
            // Each tuple names a child object, the field linking it to its parent level, and a
            // display label; index 0 is the first step down from the account plan.
            List<(string ChildObjectApiName, Field Field, string AccountPlanRelationshipLabel)> accountPlanHierarchy =
                ServiceLocator.Current.GetInstance<ITortenexSettingsProvider>().AccountPlanObjectHierarchy.ToList();

            // Without a configured hierarchy there is no path from an account plan to action
            // items, so nothing is queried.
            if (accountPlanHierarchy.Count == 0)
            {
                return new();
            }

            // Overwrite the outbound name to be able to query action items by account plan with eager loading
            var firstHierarchyItem = accountPlanHierarchy[0].Field.Clone();
            firstHierarchyItem.RelationshipOutboundName = "account_plan__vr";
            // A List indexer returns a copy of the tuple, so the element is replaced whole with a
            // new tuple carrying the renamed field.
            accountPlanHierarchy[0] = (accountPlanHierarchy[0].ChildObjectApiName, firstHierarchyItem,
                accountPlanHierarchy[0].AccountPlanRelationshipLabel);

            // Labels are extracted once and shared by every conversion; ConvertToCallActionItems
            // uses at most the first three.
            var relationshipLabels = accountPlanHierarchy.Select(x => x.AccountPlanRelationshipLabel).ToList();
            // Ids failing IsSomething are skipped. Each remaining plan gets its own Task.Run, so
            // the plan queries run concurrently and touch the shared cache only under the lock.
            Task<List<VMCallActionItem>>[] associatedAccountPlanTasks = associatedAccountPlanIds.Where(x => x.IsSomething())
                .Select(accountPlanId => Task.Run(() => GetActionItemsForAccountPlan(accountPlanId, accountPlanHierarchy, relationshipLabels))).ToArray();

            // Blocks the calling thread until every plan query finishes; an exception from any
            // task surfaces here wrapped in an AggregateException.
            Task.WhenAll(associatedAccountPlanTasks).Wait();

            // Runs on the calling thread after the plan queries, and returns an empty list when
            // callId fails IsSomething.
            var completedActionItemsForCall = GetCompletedActionItemsForCall(callId, accountPlanHierarchy, relationshipLabels);

            // An item can arrive from several plans and from the call query; grouping by id keeps
            // the first occurrence. If plan P1 and the call query both return item A, the copy
            // from P1 is kept.
            var allActionItems = associatedAccountPlanTasks.SelectMany(t => t.Result).Concat(completedActionItemsForCall)
                .GroupBy(x => x.ActionItem.id).Select(g => g.First())
                .ToList();

            // Completed items are kept only when call2__v matches the call id or mobile id. Open
            // items are kept unless they start after the call date or were due before it, and only
            // if they have no account or one of the associated accounts. Because && binds tighter
            // than ||, the account check applies only to open items. An open item starting one day
            // after the call date is dropped; one with no dates and no account is kept.
            if (showUncompletedActionItems)
            {
                return allActionItems
                    .Where(
                        x => x?.ActionItem != null &&
                            ((x.ActionItem.action_item_status__v == ActionItemStatus.Completed && x.ActionItem.call2__v.IsSomething() && (x.ActionItem.call2__v == callId || x.ActionItem.call2__v == callMobileId)) ||
                             (x.ActionItem.action_item_status__v != ActionItemStatus.Completed && !(
                                 (x.ActionItem.start_date__v.HasValue && callDate.HasValue && x.ActionItem.start_date__v.Value > callDate.Value) ||
                                 (x.ActionItem.due_date__v.HasValue && callDate.HasValue && x.ActionItem.due_date__v.Value < callDate.Value)))
                              && (x.ActionItem.account__v.IsNothing() || associatedAccountIds.Contains(x.ActionItem.account__v))))
                    .OrderBy(x => x.ActionItem.name__v)
                    .ToList();
            }

            // Without the flag, only completed items tied to this call by id or mobile id remain,
            // ordered by name.
            return allActionItems
                .Where(
                    x => x?.ActionItem != null 
                        && x.ActionItem.action_item_status__v == ActionItemStatus.Completed
                        && x.ActionItem.call2__v.IsSomething()
                        && (x.ActionItem.call2__v == callId || x.ActionItem.call2__v == callMobileId))
                .OrderBy(y => y.ActionItem.name__v)
                .ToList();
        }

        /// <summary>
        /// Queries completed action items whose call2__v equals callId, with single quotes doubled
        /// so the id stays inside the string literal.
        /// </summary>
        private static List<VMCallActionItem> GetCompletedActionItemsForCall(string callId, List<(string ChildObjectApiName, Field Field, string AccountPlanRelationshipLabel)> accountPlanHierarchy, List<string> relationshipLabels)
        {
            if (callId.IsNothing())
            {
                return new();
            }

            var actionItemDataService = DataServiceFactory.GetInstance();
            actionItemDataService.ObjectName = ActionItemFields.OBJECT_NAME;
            actionItemDataService.SelectFields = MetadataProvider.GetQueryFields(actionItemDataService.ObjectName);
            actionItemDataService.WhereClause = $"{ActionItemFields.ACTION_ITEM_STATUS} = '{ActionItemStatus.Completed}' " +
                                                $"AND call2__v = '{callId.Replace("'", "''")}'";

            // Parent queries must be attached before Execute so the returned items carry their
            // account and hierarchy parents for ConvertToCallActionItems.
            AddParentDataServicesForActionItems(actionItemDataService, accountPlanHierarchy);
            actionItemDataService.Execute();

            return ConvertToCallActionItems(actionItemDataService.GetSObjects(), accountPlanHierarchy, relationshipLabels);
        }

        /// <summary>
        /// Returns the cached list for a plan when present. Otherwise it runs two queries, a nested
        /// one down the hierarchy and a direct one on the action item's account plan field, and
        /// caches their combined results.
        /// </summary>
        private static List<VMCallActionItem> GetActionItemsForAccountPlan(string accountPlanId, List<(string ChildObjectApiName, Field Field, string AccountPlanRelationshipLabel)> accountPlanHierarchy, List<string> relationshipLabels)
        {
            // If action items exist get them from memory instead of querying the database
            lock (ActionItemsRelatedToAccountPlanLock)
            {
                if (ActionItemsRelatedToAccountPlan.TryGetValue(accountPlanId, out var actionItems))
                {
                    return actionItems;
                }
            }

            // This exclusion clause is appended to both action item where clauses below.
            var templateClause = SeltaVo.Metadata.TemplateExclusionQuery.AndNotTemplateClause(ActionItemFields.OBJECT_NAME);

            // The root query selects the single account plan by id; every hierarchy level is
            // nested beneath it as a child query.
            IDataService accountPlanDataService = DataServiceFactory.GetInstance();
            accountPlanDataService.ObjectName = AccountPlanFields.OBJECT_NAME;
            accountPlanDataService.SelectFields = new HashSet<string> { "name__v" };
            accountPlanDataService.WhereClause = $"id = '{accountPlanId.Replace("'", "''")}'";

            IDataService currentParent = accountPlanDataService;

            IDataService actionItemDataService = DataServiceFactory.GetInstance();
            // Each level becomes a child of the previous one, linked by its inbound relationship
            // name. A three-level hierarchy gives account plan, level 1, level 2, level 3, and
            // actionItemDataService ends up as the deepest child.
            foreach (var hierarchyItem in accountPlanHierarchy)
            {
                actionItemDataService = DataServiceFactory.GetInstance();
                actionItemDataService.ObjectName = hierarchyItem.ChildObjectApiName;
                actionItemDataService.SelectFields = new HashSet<string> { "name__v" };
                actionItemDataService.WhereClause = SeltaVo.Metadata.TemplateExclusionQuery.NotTemplatePredicate(actionItemDataService.ObjectName);
                currentParent.AddChild(hierarchyItem.Field.RelationshipInboundName, actionItemDataService);
                currentParent = actionItemDataService;
            }

            // The assignee filter (empty, null or the logged-in user), the full field list and the
            // parent queries are applied only when the deepest level is the action item object.
            // ConvertToCallActionItems keeps only MActionItem records in any case.
            if (actionItemDataService.ObjectName == ActionItemFields.OBJECT_NAME)
            {
                actionItemDataService.SelectFields = MetadataProvider.GetQueryFields(actionItemDataService.ObjectName);
                actionItemDataService.WhereClause = $"({ActionItemFields.ASSIGNEE} = '' " +
                                                    $"or {ActionItemFields.ASSIGNEE} is NULL " +
                                                    $"or {ActionItemFields.ASSIGNEE} = '{MUser.LoginUser.id}')"
                                                    + templateClause;
                AddParentDataServicesForActionItems(actionItemDataService, accountPlanHierarchy);
            }

            // Only the root is executed; the nested results are read back below through GetChild.
            accountPlanDataService.Execute();

            var queryResults = accountPlanDataService.GetSObjects();
            // Walks down one level per hierarchy item, flattening each record's children and
            // treating missing children as empty. With two level-1 records holding three action
            // items each, this yields six records.
            var combinedActionItems = accountPlanHierarchy.Aggregate(queryResults, 
                (current, hierarchyItem) => current.SelectMany(x => x.GetChild(hierarchyItem.Field.RelationshipInboundName) ?? Enumerable.Empty<SObject>()).ToList());

            var result = ConvertToCallActionItems(combinedActionItems, accountPlanHierarchy, relationshipLabels);

            // A second query fetches items pointing directly at the plan through the account plan
            // field, with the same assignee and template filters. An item reachable both ways
            // appears twice in result and is deduplicated later by GetCallAssociatedActionItems.
            var actionItemDataservice = DataServiceFactory.GetInstance();
            actionItemDataservice.ObjectName = ActionItemFields.OBJECT_NAME;
            actionItemDataservice.SelectFields = MetadataProvider.GetQueryFields(actionItemDataservice.ObjectName);
            actionItemDataservice.WhereClause = $"{ActionItemFields.ACCOUNT_PLAN} = '{accountPlanId.Replace("'", "''")}'" +
                                                $" AND ({ActionItemFields.ASSIGNEE} = '' " +
                                                $"or {ActionItemFields.ASSIGNEE} is NULL " +
                                                $"or {ActionItemFields.ASSIGNEE} = '{MUser.LoginUser.id}')" + templateClause;

            AddParentDataServicesForActionItems(actionItemDataservice, accountPlanHierarchy);
            actionItemDataservice.Execute();

            result.AddRange(ConvertToCallActionItems(actionItemDataservice.GetSObjects(), accountPlanHierarchy, relationshipLabels));

            // The cached list is the same instance that is returned, so later callers share it.
            lock (ActionItemsRelatedToAccountPlanLock)
            {
                ActionItemsRelatedToAccountPlan[accountPlanId] = result;
            }

            return result;
        }

        /// <summary>
        /// Always adds the account as a parent. For each hierarchy item, it adds a name-only parent
        /// query only when the action item object has a field with the same outbound relationship
        /// name, and that field's ReferenceTo supplies the parent object.
        /// </summary>
        private static void AddParentDataServicesForActionItems(IDataService actionItemDataService,
            List<(string ChildObjectApiName, Field Field, string AccountPlanRelationshipLabel)> accountPlanHierarchy)
        {
            // Parents
            var accountDataService = DataServiceFactory.GetInstance();
            accountDataService.ObjectName = VaultApiDefines.Account;
            accountDataService.SelectFields = new HashSet<string> { "id", "name__v", "object_type__v" };
            actionItemDataService.AddParent(ActionItemFields.ACCOUNT_RELATIONSHIP, accountDataService);

            var fields = MetadataProvider.GetObjectFields(ActionItemFields.OBJECT_NAME);
            foreach (var hierarchyItem in accountPlanHierarchy)
            {
                var field = fields.FirstOrDefault(x => x.RelationshipOutboundName == hierarchyItem.Field.RelationshipOutboundName);
                if (field != null)
                {
                    var parentDataService = DataServiceFactory.GetInstance();
                    parentDataService.ObjectName = field.ReferenceTo;
                    parentDataService.SelectFields = new HashSet<string> { "name__v" };
                    actionItemDataService.AddParent(hierarchyItem.Field.RelationshipOutboundName, parentDataService);
                }
            }
        }

        /// <summary>
        /// Records that are not MActionItem are dropped. Label and value slots are filled for up to
        /// three hierarchy levels. A value is the name__v of the parent under that level's outbound
        /// name, or null when the level or the parent is missing.
        /// </summary>
        private static List<VMCallActionItem> ConvertToCallActionItems(IList<SObject> actionItems,
            List<(string ChildObjectApiName, Field Field, string AccountPlanRelationshipLabel)> accountPlanHierarchy,
            List<string> relationshipLabels)
        {
            return actionItems.OfType<MActionItem>().Select(actionItem => new VMCallActionItem(
                actionItem,
                actionItem.GetParent(ActionItemFields.ACCOUNT_RELATIONSHIP) as MAccount,
                actionItem is { action_item_status__v: ActionItemStatus.Completed })
            {
                FirstRelationshipLabel = relationshipLabels.ElementAtOrDefault(0),
                SecondRelationshipLabel = relationshipLabels.ElementAtOrDefault(1),
                ThirdRelationshipLabel = relationshipLabels.ElementAtOrDefault(2),
                FirstRelationshipValue = accountPlanHierarchy.Count > 0 ? actionItem.GetParent(accountPlanHierarchy.ElementAtOrDefault(0).Field.RelationshipOutboundName)?.name__v : null,
                SecondRelationshipValue = accountPlanHierarchy.Count > 1 ? actionItem.GetParent(accountPlanHierarchy.ElementAtOrDefault(1).Field.RelationshipOutboundName)?.name__v : null,
                ThirdRelationshipValue = accountPlanHierarchy.Count > 2 ? actionItem.GetParent(accountPlanHierarchy.ElementAtOrDefault(2).Field.RelationshipOutboundName)?.name__v : null
            }).ToList();
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Guards the cache dictionary, which plan queries read and write from thread-pool tasks.
        /// </summary>
        private static readonly object ActionItemsRelatedToAccountPlanLock = new();
        private static readonly Dictionary<string, List<VMCallActionItem>> ActionItemsRelatedToAccountPlan = new();

        #endregion Fields
    }
}
