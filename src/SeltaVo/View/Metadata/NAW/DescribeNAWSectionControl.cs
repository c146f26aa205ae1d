/*
 * Section configuration over a synthetic single-column layout section that builds an NAWSection;
 * SObjectName is a settable property this class never reads.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;

namespace SeltaVo.View.Metadata.NAW;

internal class DescribeNAWSectionControl : DescribeSectionConfig
{
    public DescribeNAWSectionControl(DescribePageConfigBase parentPage) : base(parentPage,
        new DescribeLayoutDetailSection
        {
            Columns = 1
        })
    {
    }

    public string SObjectName { get; set; }


    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        return new global::SeltaVo.View.NAW.NAWSection(tortenexPage, this);
    }
}
