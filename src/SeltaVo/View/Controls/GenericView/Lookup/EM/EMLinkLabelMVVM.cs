/*
 * Two link-label variants, one built on TortenexLinkLabelMVVM and one on
 * TortenexLinkLabelSearchLayout, add the events-management filter to the inherited where clause.
 * Both ask EMLookupFilterHelper for the predicate that matches the parent object name, this lookup
 * field's name and the parent model, and combine it with the base clause.
 */
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public class EMLinkLabelMVVM : TortenexLinkLabelMVVM
    {
        public EMLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override string WhereClause()
        {
            VMBase vm = GetDataContext();
            // Without a data context there is no parent model to filter by, so only the base
            // clause is used.
            if (vm != null)
            {
                // GetPredicate returns "TRUE" for pairs it does not handle and "FALSE" when a
                // required field is missing, so the combined clause can also exclude every row.
                string emFilterClause = EMLookupFilterHelper.GetPredicate(vm.SObjectName, VMField.DescribeControl.DefnField.Name, vm.Model);
                return CombineSqlQueryPredicate.CombinePredicates(base.WhereClause(), emFilterClause);
            }
            return base.WhereClause();
        }
    }

    public class EMLinkLabelSearchLayout : TortenexLinkLabelSearchLayout
    {
        public EMLinkLabelSearchLayout(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override string WhereClause()
        {
            VMBase vm = GetDataContext();
            // Same logic as EMLinkLabelMVVM.WhereClause, applied on the search-layout base class.
            if (vm != null)
            {
                string emFilterClause = EMLookupFilterHelper.GetPredicate(vm.SObjectName, VMField.DescribeControl.DefnField.Name, vm.Model);
                return CombineSqlQueryPredicate.CombinePredicates(base.WhereClause(), emFilterClause);
            }
            return base.WhereClause();
        }
    }
}
