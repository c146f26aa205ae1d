/*
 * Related list configuration for inventory monitoring records that turns each column into a field
 * config. Columns wrapped in toLabel(...) are unwrapped for the name check. The related order
 * lookup is shown as the order's name field through the lookup relationship, and everything else
 * goes to the base.
 */
namespace SeltaVo.View.Metadata.InventoryMonitor
{
    using System;
    using System.Linq;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using CommonServiceLocator;
    
    public class DescribeInvMonRelatedListControl : DescribeRelatedListConfig
    {
        
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public DescribeInvMonRelatedListControl(DescribePageConfigBase page) : 
                base(page)
        {
            // Fixes the described object, so related_order__v is looked up on inventory
            // monitoring.
            this.ObjectName = "inventory_monitoring__v";
        }
        
        internal override DescribeFieldConfig CreateDescribeFieldConfig(string columnName, string columnLabel = null)
        {
            string fieldName = columnName;
            // 
            // remove toLabel function
            // 
            if (fieldName.StartsWith("toLabel("))
            {
                // Drops the 8-character prefix and the closing parenthesis: "toLabel(status__v)"
                // has length 18, so Substring(8, 9) yields "status__v".
                fieldName = columnName.Substring(8, (columnName.Length - 9));
            }
            // 
            // handle related order lookup
            // 
            if ((fieldName == "related_order__v"))
            {
                // Any missing piece (the object describe, the lookup field, or order__v.name__v)
                // makes the column yield null instead of a config.
                DescribeObjectResult objDescribe = this._metadataProvider.GetDescribeObjectResult(this.ObjectName);
                if ((objDescribe == null))
                {
                    return null;
                }
                Field fld = objDescribe.Fields.FirstOrDefault(
                    (Field x) => 
                    {
                        return (x.Name == fieldName);
                    });
                if ((fld == null))
                {
                    return null;
                }
                Field nameFld = this._metadataProvider.GetFieldDefn("order__v", "name__v");
                if ((nameFld == null))
                {
                    return null;
                }
                // Shows the order name field under the lookup's label, bound to a path R.Name,
                // where R is the lookup's outbound relationship name.
                return new DescribeFieldConfig(nameFld, this, this.ParentPage.ViewMode, fld.Label, (fld.RelationshipOutboundName + ".Name"));
            }
            // Other columns are passed with the original columnName, so any toLabel wrapper is
            // left for the base to handle.
            return base.CreateDescribeFieldConfig(columnName, columnLabel);
        }
    }
}
