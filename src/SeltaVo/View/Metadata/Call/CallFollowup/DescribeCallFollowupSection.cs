/*
 * Section configuration for call follow-up layouts, created by DescribeCallFollowupPage. Each
 * field becomes a DescribeCallFollowupField and the section renders as a CallFollowupSection.
 * Unlike the call section, it never returns null for a field, so no field is dropped here.
 */
using Microsoft.UI.Xaml.Controls;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Call.CallFollowup;

namespace SeltaVo.View.Metadata.Call.CallFollowup
{
    public class DescribeCallFollowupSection : DescribeSectionConfig
    {
        public DescribeCallFollowupSection
            (DescribePageConfigBase parentPage, DescribeLayoutSection section) :
            base(parentPage, section)
        {
        }

        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            return new DescribeCallFollowupField(field, item, section);
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new CallFollowupSection(tortenexPage, this);
        }
    }
}
