/*
 * Lookup link label for expense estimates. It appends the expense type name to the inherited
 * columns, then adds the search-layout columns, keeping the EM where clause.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMExpenseEstimateLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMExpenseEstimateLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // The expense type name is inserted before the search-layout columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// A one-entry static list shared by all instances.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMExpenseEstimate.Names.expense_type_name
        };
    }
}
