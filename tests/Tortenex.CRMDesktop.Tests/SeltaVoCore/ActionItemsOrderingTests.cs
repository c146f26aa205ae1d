using SeltaVo.Utils;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Features;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// A record's action buttons put in their fixed order: the real ordering over plain action items.
    /// </summary>
    public class ActionItemsOrderingTests
    {
        private static ActionItem Action(string key, string name = null) => new ActionItem { Key = key, DisplayName = name ?? key };

        [Fact]
        public void Actions_go_in_section_order_custom_ones_by_name_with_splits_between_the_groups()
        {
            var input = new List<ActionItem>
            {
                Action("Delete"), Action("zz_custom__c", "Zeta"), Action("record_call__v"), Action("Edit"),
                Action("aa_custom__c", "Alpha"), Action("addattachment__v"), Action("send_email__v"),
            };

            var ordered = new ActionItemsOrdering(input).ItemsInOrder();

            Assert.Equal(new[] { "record_call__v", "send_email__v", "addattachment__v", "aa_custom__c", "zz_custom__c", "Edit", "Delete" }, ordered.Select(a => a.Key));
            Assert.Equal(new[] { "send_email__v", "zz_custom__c" }, ordered.Where(a => a.IsSplitItem).Select(a => a.Key));
            // A first-section action takes its icon and the primary kind; the others keep their own.
            Assert.Equal((DSIconType.RecordCall, DSButtonType.Primary), (ordered[0].DSIconType, ordered[0].DSButtonType));
            Assert.Equal(DSIconType.Email, ordered[1].DSIconType);
            Assert.Equal((DSIconType._None, DSButtonType.TextOnly), (ordered[2].DSIconType, ordered[2].DSButtonType));
            Assert.Equal(7, input.Count);
        }
    }
}
