/*
 * Builds call objective sections: each field becomes a DescribeCallObjectiveField, and the section
 * renders as a CallObjectiveSection view.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.Call;

namespace SeltaVo.View.Metadata.CallObjectives;
using global::Metadata.SeltaVo.Metadata.VaultLayout;
using global::Metadata.SeltaVo.Metadata.VaultObject;

public class DescribeCallObjectiveSection: DescribeSectionConfig
{
    public DescribeCallObjectiveSection(DescribePageConfigBase parentPage, DescribeLayoutSection section): base(parentPage, section) {}
    
    internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem? item, DescribeSectionConfig section)
    {
        var c = new DescribeCallObjectiveField(field, item, section);
        // prerequisite__v and non_executable__v are set read-only here; other fields keep whatever
        // the base configuration gives them.
        if (field.Name == "prerequisite__v" || field.Name == "non_executable__v")
        {
            c.ReadOnly = true;
        }
        return c;
    }
    
    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        return new CallObjectiveSection(tortenexPage, this);
    }
}
