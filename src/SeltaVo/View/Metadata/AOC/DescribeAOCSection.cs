/*
 * Section configuration for acknowledgement pages whose only change from the base is that it
 * renders as an AOCSection bound to the given page.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.AOC;

namespace SeltaVo.View.Metadata.AOC;


internal class DescribeAOCSection : DescribeSectionConfig
{
    public DescribeAOCSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) 
        : base(parentPage, section)
    {
    }
    
    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        return new AOCSection(tortenexPage, this);
    }
}
