/*
 * Lookup link label for events-management vendors. It adds email, phone number and key contact to
 * the inherited columns, then the search-layout columns, with the EM row filter from the base
 * class.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMVendorLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMVendorLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // The vendor contact fields come before the search-layout columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// Static and shared by all instances; passed on in the listed order.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMVendor.Names.email,
            MEMVendor.Names.phone_number,
            MEMVendor.Names.key_contact
        };
    }
}
