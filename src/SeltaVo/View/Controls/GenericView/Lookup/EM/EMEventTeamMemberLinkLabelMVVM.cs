/*
 * Lookup link label for event team members. It adds email, phone number and role to the inherited
 * columns, then the search-layout columns, and applies the EM row filter.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMEventTeamMemberLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMEventTeamMemberLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // Team-member contact fields are added before the search-layout columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// A static array, so the same three names are used by every instance.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMEventTeamMember.Names.email,
            MEMEventTeamMember.Names.phone_number,
            MEMEventTeamMember.Names.role
        };
    }
}
