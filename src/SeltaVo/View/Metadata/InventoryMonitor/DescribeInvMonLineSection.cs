/*
 * Section configuration for inventory monitoring lines. It takes the base field configs, locks six
 * identifying fields as read-only, and renders the section as an InvMonLineSection.
 */
namespace SeltaVo.View.Metadata.InventoryMonitor
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using SeltaVo.View.InventoryMonitor;
    
    internal class DescribeInvMonLineSection : DescribeSectionConfig
    {
        
        public DescribeInvMonLineSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : 
                base(parentPage, section)
        {
        }
        
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // The base builds the config first and the switch only sets ReadOnly on it, so fields
            // outside the list keep whatever the base chose.
            DescribeFieldConfig dbInvMonLineCtrl = base.CreateDescribeFieldConfig(field, item, section);
            string name = field.Name;
            switch (name)
            {
                case "product__v":
                case "inventory_monitoring__v":
                case "u_m__v":
                case "product_identifier__v":
                case "line_rank__v":
                case "user_modified__v":
                    dbInvMonLineCtrl.ReadOnly = true;
                    break;
            }
            return dbInvMonLineCtrl;
        }
        
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            // The rendered section receives both the page and this section configuration.
            return new InvMonLineSection(tortenexPage, this);
        }
    }
}
