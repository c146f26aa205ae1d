/*
 * Configures medical insight layout sections. The description__v field gets a rich-text field
 * config, and every other field goes through the base factory. The section renders through a
 * MedicalInsightSection built around this config.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.MedicalInsights
{
    internal class DescribeMedicalInsightSection : DescribeSectionConfig
    {
        public DescribeMedicalInsightSection(DescribePageConfigBase parentPage, DescribeLayoutSection descrSection) :
            base(parentPage, descrSection)
        {
        }

        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field fld, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // Only description__v gets DescribeMedInsDescFieldControl, whose page field renders
            // the value as HTML instead of plain text.
            if (fld.Name == "description__v")
            {
                return new DescribeMedInsDescFieldControl(fld, item, section);
            }
            return base.CreateDescribeFieldConfig(fld, item, section);
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new MedicalInsightSection(tortenexPage, this);
        }
    }
}
