/*
 * Puts display text on shared placeholder model instances, such as "none", "all", "unassigned" and
 * the dummy and bundle products, and on the two order-line separator rows. Most labels come from a
 * MessageManager catalog lookup that falls back to the English literal given beside the key. The
 * plain "none" entries all share MessageManager.StringNone. The assortment "others" section label
 * is the only one taken from field metadata.
 */
namespace SeltaVo.Settings
{
    using Tortenex.CrmDesktop.Common;
    using SeltaVo.Model;
    using SeltaVo.Model.OrderManagement;
    using SeltaVo.ViewModel;
    using SeltaVo.Database;
    using SeltaVo.ViewModel.OrderManagement.OrderLine;
    using SQLite;
    using SeltaVo.Sync;
    using SeltaVo.Common;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;

    public class DefaultMessageUpdater : IDefaultMessageUpdater
    {
        public void UpdateDefaultsAfterLoad()
        {
            // The metadata provider is resolved here but used only for the assortment section
            // label below.
            IMetadataProvider metadata = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
            MAddress.AddressNone.name__v = MessageManager.StringNone;
            MProduct.ProductNone.name__v = MessageManager.StringNone;
            // The common "All" key is also used for MAccountPartner.AccountAll, but
            // MAccount.AccountAll uses a tablet key whose fallback is "<All>", so the two account
            // lists can show different text.
            MProduct.ProductAll.name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All");
            MProduct.ProductUnassigned.name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNASSIGNED, MessageCatalogConstants.MSG_CAT_TABLET, "Unassigned");
            MProduct.DummyProduct.name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_GENERAL_COMMENT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "General Comment");
            // This key and fallback are repeated for VMBundleSeparator.BundleSeparator, so the
            // bundle product name and the bundle separator title read the same.
            MProduct.BundleProduct.name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_BUNDLE_PACK, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Bundle Packs");
            MOrderCampaign.CampaignNone.name__v = MessageManager.StringNone;
            MAccount.AccountNone.name__v = MessageManager.StringNone;
            MContract.ContractNone.name__v = MessageManager.StringNone;
            MAccount.AccountAll.name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ALL, MessageCatalogConstants.MSG_CAT_TABLET, "<All>");
            MObjectType.None.name__v = MessageManager.StringNone;
            MAccountPartner.AccountNone.name__v = MessageManager.StringNone;
            MAccountPartner.AccountAll.name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All");
            MAssortment.AssortmentNone.name__v = MessageManager.StringNone;
            // GetFieldDefn is called twice. If the lookup returns null, the label is the literal
            // "Others"; otherwise it is that field definition's Label.
            MAssortmentLine.SectionOther.section_label__v = metadata.GetFieldDefn("assortment__v", "all_others__v", true) == null ?
                                                            "Others" :
                                                             metadata.GetFieldDefn("assortment__v", "all_others__v", true)?.Label;
            VMBundleSeparator.BundleSeparator.Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_BUNDLE_PACK, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Bundle Packs");
            VMBundleSeparator.ProductSeparator.Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRODUCT_SEPARATOR, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Products");
        }
    }
}
