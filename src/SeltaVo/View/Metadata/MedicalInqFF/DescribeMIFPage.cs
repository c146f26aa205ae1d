/*
 * Describes a medical inquiry fulfillment page: it renders as a VMedicalInqFFPage, not using the
 * view model passed in, and wraps every layout section in a DescribeMIFFSection so that section's
 * read-only rules apply.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.MedicalInqFF;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.MedicalInqFF
{
    internal class DescribeMIFPage : DescribePageConfigBase
    {
        public DescribeMIFPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
        {
        }

        public override TortenexPage CreateTortenexPage(VMBase vm)
        {
            return new VMedicalInqFFPage(this);
        }
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeMIFFSection(this, section);
        }
    }
}
