/*
 * Field configuration for medical events that renders address__v with MedicalEventAddressField and
 * every other field with the base page field.
 */
namespace SeltaVo.View.Metadata.MedicalEvent
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using SeltaVo.View.MedicalEvent;
    
    internal class DescribeMedicalEventField : DescribeFieldConfig
    {
        
        public DescribeMedicalEventField()
        {
        }
        
        internal DescribeMedicalEventField(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : 
                base(field, item, section)
        {
        }
        
        public override TortenexPageField CreateTortenexPageField()
        {
            if ((DefnField.Name == "address__v"))
            {
                return new MedicalEventAddressField(this);
            }
            return base.CreateTortenexPageField();
        }
    }
}
