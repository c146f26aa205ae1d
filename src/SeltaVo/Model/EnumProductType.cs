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
        [DescriptionEnumValue("Ddm")]
        Ddm,

        // Other names that callers read for the members above.
        ProductGroup = Product_Group, // RepoOrderProducts (bundle groups)
        eProductTypeGroup = Product_Group, // OrderProduct (IsGroup, bundle packs)
        Group = Product_Group, // ContractProduct.IsGroup
        eProductTypeDetailGroup = Detail_Group, // RepoDynamicAttribute
        eProductTypeKitItem = Kit_Item, // OrderProduct
        PrintedMaterial = BRC, // RepoVMCallReport: these go to BRCProducts
        PromotionalMaterial = Promotional, // RepoVMCallReport: these go to PromoProducts
        PromotionalMaterialHighValue = HVPromotional, // RepoVMCallReport: these go to HVPromoProducts
        TRANSACTABLE = Sample, // VMAgenticCallSamplesSection: the samples given with BRC on a group call
        TRANSACTABLE_ALT = Alt_Sample, // VMAgenticCallSamplesSection
        Product = Detail, // RepoVMCallReport: the single discussed detail product
        Brand = Detail, // ContractProduct, RepoContractProducts, VMCallReport: detail products are the brands
        eProductTypeBrand = Detail, // OrderProduct.IsBrand
        detail = Detail, // RulesForOrder
        eProductTypeAccount = Detail, // RepoDynamicAttribute: the products of My Setup that configurations name
        VirtualProduct = Sample, // RepoVMCallReport: these go to SampleProducts
        PhysicalProduct = Alt_Sample, // RepoVMCallReport: these go to AltSampleProducts
        collateral = Promotional, // RulesForOrder
        Kit = Order, // RepoOrderProducts: the order products (a kit when it has kit items, else a plain product)
    }
}
