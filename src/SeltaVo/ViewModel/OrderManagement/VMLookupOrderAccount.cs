/*
 * Fills an account lookup for order entry. It gathers the header columns, extra fields and
 * order-type fields into one select list. It then combines the caller's where clause with a
 * criteria-filter predicate, a self-reference guard and the controlling-field predicate, and runs
 * a single query. From the results it builds rows and drops accounts with no default order type.
 * Search text and sorting are applied last, once rows exist.
 */
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.LookupCriteriaFilter;


namespace SeltaVo.ViewModel.OrderManagement
{
    internal class VMLookupOrderAccount : GenericVM.Lookup.VMLookup
    {
        public VMLookupOrderAccount(string sObjectName, SObject parentSObj, string fieldName, string controllingFieldPredicate)
            : base(sObjectName, parentSObj, fieldName, controllingFieldPredicate)
        {
        }

        public override void Initialize(IEnumerable<GenericVM.Lookup.LookupItem> items, string whereClause, string filter = null)
        {
            // A null or empty item list returns early, leaving the lookup unpopulated and running
            // no query.
            if (items == null)
            {
                return;
            }
            List<GenericVM.Lookup.LookupItem> itemsList = items.ToList();
            if (itemsList.Count == 0)
            {
                return;
            }
            // The set keeps a field named both as a header and as an extra from being selected
            // twice.
            HashSet<string> fieldsToSelect = new HashSet<string>(); //query of particular fields only
            List<GenericVM.Lookup.LookupItem> latestHeaderItems = ValidateLookupItems(itemsList);
            foreach (GenericVM.Lookup.LookupItem header in latestHeaderItems)
            {
                fieldsToSelect.Add(header.FieldName);
            }
            foreach (string extraFieldName in ExtraFieldNames)
            {
                fieldsToSelect.Add(extraFieldName);
            }
            string predicate = new LookupCriteriaFilter.LookupCriteriaFilter(Parent, FieldName, SObjectName, true).GetCriteriaPredicate();
            predicate = AddPreventSelfReferencingPredicateIfNeeded(predicate, Parent, FieldName, SObjectName);

            // These order-type fields are selected whether or not any header shows them.
            fieldsToSelect.Add("default_order_type__v");
            fieldsToSelect.Add("order_type__v");
            fieldsToSelect.Add("no_orders__v");
            BuildHeaderItems(latestHeaderItems);

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = SObjectName;
            dataService.SelectFields = fieldsToSelect;
            dataService.WhereClause = CombineSqlQueryPredicate.CombinePredicates(whereClause, predicate, ControllingFieldPredicate);
            FromOptimizedSource = true;

            dataService.Execute(true);

            List<SObject> sobjList = dataService.GetSObjects().ToList();

            BuildRawItems(latestHeaderItems, sobjList);
            // Walking backwards lets RemoveAt run without skipping an item. With five rows,
            // removing index 3 leaves indices 0 to 2 unchanged for the rest of the loop.
            for (int i = RawItems.Count - 1; i >= 0; i--)
            {
                var mAccount = RawItems[i].Sobj as MAccount;
                // Rows whose object is not an MAccount are kept.
                if (mAccount != null && mAccount.DefaultOrderType == null)
                    RawItems.RemoveAt(i);
            }
            SearchText = filter;
            // Sorting runs only when there is at least one header column to sort on.
            if (HeaderItems.Count > 0)
                SortItems.Execute(HeaderItems[0].Value);
        }
    }
}
