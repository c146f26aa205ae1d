/*
 * Lookup link label for event speaker records. It shows the inherited columns, then speaker name,
 * speaker status, meal opt-in and speaker identifier, then the search-layout columns; rows are
 * filtered by EMLinkLabelMVVM.
 */
using System.Collections.Generic;
using SeltaVo.Model.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public sealed class EMEventSpeakerLinkLabelMVVM : EMLinkLabelMVVM
    {
        public EMEventSpeakerLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = base.GetLookupItems();

            // The fixed speaker fields sit between the base columns and the search-layout columns.
            AddLookupItemsFromFieldNames(_hardcodedFieldsToShow, lookupItems);
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }

        /// <summary>
        /// Static, shared by all instances, and passed on in the order listed.
        /// </summary>
        private static readonly string[] _hardcodedFieldsToShow = new[]
        {
            MEMEventSpeaker.Names.speaker_name,
            MEMEventSpeaker.Names.em_event_speaker_status,
            MEMEventSpeaker.Names.meal_opt_in,
            MEMEventSpeaker.Names.speaker_identifier
        };
    }
}
