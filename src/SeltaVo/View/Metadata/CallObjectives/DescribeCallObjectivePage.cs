/*
 * Page configuration for call objectives that renders as a VCallObjectivePage and builds every
 * layout section as a DescribeCallObjectiveSection, which marks the prerequisite and
 * non-executable fields read-only.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.CallObjectives;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.CallObjectives;
using global::Metadata.SeltaVo.Metadata.VaultLayout;

internal class DescribeCallObjectivePage : DescribePageConfigBase
{
    public DescribeCallObjectivePage(string objectName, string objectType, DescribeLayout layout, bool viewMode) :
        base(objectName, objectType, layout, viewMode)
    {
    }
    
    public override TortenexPage CreateTortenexPage(VMBase? vm = null)
    {
        return new VCallObjectivePage(this);
    }
    
    protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
    {
        return new DescribeCallObjectiveSection(this, section);
    }
}
