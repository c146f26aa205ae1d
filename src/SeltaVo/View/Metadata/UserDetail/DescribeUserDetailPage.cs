/*
 * The page configuration for user detail. Layout sections become DescribeUserDetailSection, and
 * the page renders as VUserDetailPage.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.UserDetail
{
    internal class DescribeUserDetailPage : DescribePageConfigBase
    {
        public DescribeUserDetailPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
        {
        }

        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // The vm argument is ignored, so the default null works.
            return new VUserDetailPage(this);
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeUserDetailSection(this, section);
        }
    }
}
