using System.Linq.Expressions;
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.Model
{
    public enum EnumProductType
    {
        [DescriptionEnumValue("")]
        None,
        [DescriptionEnumValue("Business_Review")]
        BRC,
        [DescriptionEnumValue("Detail")]
        Detail,
        [DescriptionEnumValue("Detail_Group")]
        Detail_Group,
        [DescriptionEnumValue("Detail_Topic")]
        Detail_Topic,
        [DescriptionEnumValue("Kit_Item")]
        Kit_Item,
        [DescriptionEnumValue("Order")]
        Order,
        [DescriptionEnumValue("Product_Group")]
        Product_Group,
        [DescriptionEnumValue("Promotional")]
        Promotional,
        [DescriptionEnumValue("Reprint")]
        Reprint,
        [DescriptionEnumValue("Sample")]
        Sample,
        [DescriptionEnumValue("Alt_Sample")]
        Alt_Sample,
        [DescriptionEnumValue("Promotional")]
        HVPromotional,
        [DescriptionEnumValue("Inventory_Monitoring")]
        Inventory_Monitoring,
    }
}
