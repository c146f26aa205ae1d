/*
 * Section configuration for the inventory monitoring header. While building field configs it
 * records on the parent page that the contract field is present, locks the related order field,
 * and renders as an InvMonSection.
 */
namespace SeltaVo.View.Metadata.InventoryMonitor
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using SeltaVo.View.InventoryMonitor;
    
    internal class DescribeInvMonSection : DescribeSectionConfig
    {
        
        public DescribeInvMonSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : 
                base(parentPage, section)
        {
        }
        
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // The cast requires the parent to be a DescribeInvMonPage; any other page type would
            // throw InvalidCastException here.
            if ((field.Name == "contract__v"))
            {
                ((DescribeInvMonPage)this.ParentPage).IsContractOnLayout = true;
            }
            DescribeFieldConfig fieldConfig = null;
            if ((field.Name == "related_order__v"))
            {
                // The related order field uses the base config but is always made read-only.
                fieldConfig = base.CreateDescribeFieldConfig(field, item, section);
                fieldConfig.ReadOnly = true;
            }
            else
            {
                fieldConfig = base.CreateDescribeFieldConfig(field, item, section);
            }
            return fieldConfig;
        }
        
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new InvMonSection(tortenexPage, this);
        }
    }
}
