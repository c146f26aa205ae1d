using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata;

/// <summary>
/// Field shown inside a control section, editable only when the section is in edit mode.
/// </summary>
public class DescribeControlFieldConfig: DescribeFieldConfig
{
    public DescribeControlFieldConfig()
    {
    }

    public DescribeControlFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        : base(section)
    {
        this.IsControlField = true;
        this.DescribeField = new DescribeField(field, section);
        this.Label = field.Label;
        this.ReadOnly = !section.IsEditMode;
        
        // Required for control sections is always False;
        // right now this is only appliable to mobile attachment section which can not set requirement
        this.Required = false;
    }

    /// <summary>
    /// Left empty so control fields never get the binding set up by the base field config.
    /// </summary>
    public override void SetDataBinding()
    {
    }
}
