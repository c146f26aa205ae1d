/*
 * The page configuration for tasks. Each layout section becomes a DescribeTaskSection, and the
 * page renders as VTaskPage.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.TortenexTask
{
    internal class DescribeTaskPage : DescribePageConfigBase
    {
        public DescribeTaskPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        {
        }

        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // The view model argument is not used, so the default null is fine.
            return new View.TortenexTask.VTaskPage(this);
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeTaskSection(this, section);
        }
    }
}
