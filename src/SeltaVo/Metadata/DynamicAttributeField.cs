/*
 * A Field subclass that adds a settable SectionName string.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Metadata
{
    public class DynamicAttributeField: Field
    {
        public DynamicAttributeField() {}

        public string SectionName { get; set; }
    }
}
