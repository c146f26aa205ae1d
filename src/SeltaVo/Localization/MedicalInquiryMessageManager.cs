/*
 * Returns the two "MEDICAL_INQUIRY" category labels. Each read calls the catalog lookup with its
 * key and default English text.
 */
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    public static class MedicalInquiryMessageManager
    {
        public static string CountryMessage => MessageManager.getMessageCatalogWithDefault("COUNTRY", "MEDICAL_INQUIRY", "Country");

        public static string MiFulfillmentTabMessage => MessageManager.getMessageCatalogWithDefault("MI_FULFILLMENT_TAB", "MEDICAL_INQUIRY", "Medical Inquiry Fulfillment");
    }
}
