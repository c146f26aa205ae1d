/*
 * Lookup link label for events-management venues. It shows the inherited columns, then formatted
 * address and venue status, then the search-layout columns; the row filter comes from
 * EMLinkLabelMVVM, which allows only eligible venues for an event's venue field.
 */
using System.Collections.Generic;
using CommonServiceLocator;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMVenueLinkLabelMVVM : EMLinkLabelMVVM
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public EMVenueLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // Address and status fields are added ahead of the search-layout columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// Static list shared by every instance of this label.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMVenue.Names.formatted_address,
            MEMVenue.Names.em_venue_status
        };
    }
}
