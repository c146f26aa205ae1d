/*
 * Field configuration for call objective sections that adds no behaviour of its own; both
 * constructors pass straight to the base, so creation and rendering follow DescribeFieldConfig.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.CallObjectives;

namespace SeltaVo.View.Metadata.CallObjectives;
using global::Metadata.SeltaVo.Metadata.VaultObject;

internal class DescribeCallObjectiveField: DescribeFieldConfig
{
    public DescribeCallObjectiveField() : base() {}
    
    internal DescribeCallObjectiveField(Field field, DescribeLayoutItem? item, DescribeSectionConfig section): base(field, item, section) {}
}
