/*
 * Section configuration used by the child account TSF page whose only change from the base is
 * rendering as a ChildAccountTSFSection view.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.ChildAccount;

namespace SeltaVo.View.Metadata.ChildAccount;

internal class DescribeChildTSFSection : DescribeSectionConfig
{
    public DescribeChildTSFSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) 
        : base(parentPage, section)
    {
    }
    
    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        return new ChildAccountTSFSection(tortenexPage, this);
    }
}
