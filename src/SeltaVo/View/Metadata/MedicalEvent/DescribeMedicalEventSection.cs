/*
 * Section configuration for medical events that builds every field as a DescribeMedicalEventField,
 * so the address field gets its own control.
 */
namespace SeltaVo.View.Metadata.MedicalEvent
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    
    internal class DescribeMedicalEventSection : DescribeSectionConfig
    {
        
        public DescribeMedicalEventSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : 
                base(parentPage, section)
        {
        }
        
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // cobrowse__v yields null instead of a field config.
            if ((field.Name == "cobrowse__v"))
            {
                return null;
            }
            return new DescribeMedicalEventField(field, item, section);
        }
    }
}
