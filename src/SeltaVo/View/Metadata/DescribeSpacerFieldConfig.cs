/*
 * Represents an empty layout slot. IsFromHiddenField separates spacers that replace hidden fields
 * from spacers placed in the layout.
 */
using Metadata;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata
{
    public class DescribeSpacerFieldConfig : DescribeBaseConfig
    {
        public override ControlType GetControlType() => ControlType.Spacer;
        internal bool IsFromHiddenField { get; init; } = false;
    }
}
