/*
 * Lookup link label for events-management catalog entries. It appends the catalog name field to
 * the inherited columns and then adds the search-layout columns, keeping the EM row filter.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMCatalogLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMCatalogLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // The catalog name is added before the search-layout columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// Static, so every instance uses this one-entry list.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMCatalog.Names.em_catalog_name
        };
    }
}
