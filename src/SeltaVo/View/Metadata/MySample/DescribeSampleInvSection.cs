/*
 * Section configuration for sample inventory pages. It builds a SampleInvSection and marks four
 * identifying fields read-only after the base class creates their configuration.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.MySample;

namespace SeltaVo.View.Metadata.MySample;

public class DescribeSampleInvSection : DescribeSectionConfig
{
    public DescribeSampleInvSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : base(
        parentPage, section)
    {
    }

    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        return new SampleInvSection(tortenexPage, this);
    }

    internal override DescribeFieldConfig CreateDescribeFieldConfig(global::Metadata.SeltaVo.Metadata.VaultObject.Field field,
        DescribeLayoutItem item, DescribeSectionConfig section)
    {
        // The base result is used directly and field.Name is read, so both must be non-null for
        // this to succeed.
        var fieldConfig = base.CreateDescribeFieldConfig(field, item, section);
        switch (field.Name)
        {
            case "inventory_for__v":
            case "previous_inventory_date_time__v":
            case "inventory_from_date__v":
            case "name__v":
                // Overrides whatever read-only state the base derived from the layout for these
                // four fields.
                fieldConfig.ReadOnly = true;
                break;
        }
        
        return fieldConfig;
    }
}
