/*
 * Lookup link label for events-management budgets. It adds budget identifier, product, territory
 * and estimated remaining to the inherited columns, then the search-layout columns; row filtering
 * comes from EMLinkLabelMVVM.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMBudgetLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMBudgetLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // The fixed budget fields come after the base columns and before the search-layout
            // columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// A single static array shared by all instances of this label.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMBudget.Names.budget_identifier,
            MEMBudget.Names.product,
            MEMBudget.Names.territory,
            MEMBudget.Names.estimated_remaining
        };
    }
}
