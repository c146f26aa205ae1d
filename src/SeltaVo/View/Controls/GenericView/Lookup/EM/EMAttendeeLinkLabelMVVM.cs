/*
 * Lookup link label for event attendee records. It keeps the events-management row filter from
 * EMLinkLabelMVVM and shows the base columns, then attendee name, status, meal opt-in and account
 * identifier, then the search-layout columns.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMAttendeeLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMAttendeeLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // The fixed attendee fields go between the inherited columns and the search-layout
            // columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// Static and shared by every instance; entries are passed to AddLookupItemsFromFieldNames
        /// in this order.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMAttendee.Names.attendee_name,
            MEMAttendee.Names.em_attendee_status,
            MEMAttendee.Names.meal_opt_in,
            MEMAttendee.Names.account_identifier
        };
    }
}
