/*
 * Page configuration for account partner layouts. Its only override turns each layout section into
 * a DescribeAccountPartnerSection; everything else is left to DescribePageConfigBase.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;

namespace SeltaVo.View.Metadata.AccountPartner
{
    class DescribeAccountPartnerPage : DescribePageConfigBase
    {
        #region constructors

        public DescribeAccountPartnerPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        {
        }
        #endregion

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeAccountPartnerSection(this, section);
        }
    }
}
