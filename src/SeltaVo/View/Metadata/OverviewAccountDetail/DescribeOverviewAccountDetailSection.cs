/*
 * Section configuration for the account overview detail page that creates its fields as
 * DescribeOverviewAccountDetailField and renders itself through OverviewAccountDetailSection.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.OverviewAccountDetail;

namespace SeltaVo.View.Metadata.OverviewAccountDetail
{
    class DescribeOverviewAccountDetailSection : DescribeSectionConfig
    {        
        public DescribeOverviewAccountDetailSection(DescribePageConfigBase parentPage, DescribeLayoutSection section)
            : base(parentPage, section)
        {
        }

        /// <summary>
        /// Every field in the section gets the overview field type; none is filtered out here,
        /// unlike the order line section.
        /// </summary>
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            return new DescribeOverviewAccountDetailField(field, item, section);
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new OverviewAccountDetailSection(tortenexPage, this); 
        }
    }
}
