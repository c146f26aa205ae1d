/*
 * Page configuration for the account overview detail view whose only change from the base page is
 * building each section as a DescribeOverviewAccountDetailSection.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.OverviewAccountDetail;

namespace SeltaVo.View.Metadata.OverviewAccountDetail
{
    class DescribeOverviewAccountDetailPage : DescribePageConfigBase
    {
        public DescribeOverviewAccountDetailPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        {
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeOverviewAccountDetailSection(this, section);
        }        
    }
}
