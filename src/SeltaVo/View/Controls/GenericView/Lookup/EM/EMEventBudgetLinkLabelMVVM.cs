/*
 * Lookup link label for event budget records. It appends the budget name to the inherited columns,
 * follows it with the search-layout columns, and keeps the EM where clause.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMEventBudgetLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMEventBudgetLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // Adds budget name after the base columns, ahead of the search-layout columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// A one-entry static list shared across instances.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMEventBudget.Names.budget_name
        };
    }
}
