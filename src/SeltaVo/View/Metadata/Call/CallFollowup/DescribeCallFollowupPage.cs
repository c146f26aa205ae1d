/*
 * Page configuration for call follow-up layouts. Its only override turns every layout section into
 * a DescribeCallFollowupSection, which in turn creates follow-up field configurations.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;

namespace SeltaVo.View.Metadata.Call.CallFollowup
{
    public class DescribeCallFollowupPage : DescribePageConfigBase
    {
        public DescribeCallFollowupPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : 
            base(objectName, objectType, layout, viewMode)
        {
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeCallFollowupSection(this, section);
        }
    }
}
