/*
 * Maps delivery methods and address field names to display labels, each read from the message
 * catalog by key and category with an English fallback. The three static methods share no state.
 * Each returns an empty string for input its switch does not cover. The two delivery-method
 * methods cover the same five methods, so adding a method means adding a case to both.
 */
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.MedicalInquiry;

namespace SeltaVo.ViewModel.MedicalInq
{
    public class VMMedicalInquiryUtils
    {
        /// <summary>
        /// Label for the "use a new destination" option of a delivery method; methods without a
        /// case give an empty string.
        /// </summary>
        public static string GetMethodNewLabel(DeliveryMethod method)
        {
            switch (method)
            {
                case DeliveryMethod.fax__v:
                    return MessageManager.getMessageCatalogWithDefault("NEW_FAX_NUMBER", "MEDICAL_INQUIRY", "New Fax Number");

                case DeliveryMethod.phone__v:
                    return MessageManager.getMessageCatalogWithDefault("SEND_TO_NEW_PHONE", "MEDICAL_INQUIRY", "New Phone Number");

                case DeliveryMethod.email__v:
                    return MessageManager.getMessageCatalogWithDefault("SEND_TO_NEW_EMAIL", "MEDICAL_INQUIRY", "Send to New Email");

                // Regular and urgent mail share one address label.
                case DeliveryMethod.mail__v:
                case DeliveryMethod.urgent_mail__v:
                    return MessageManager.getMessageCatalogWithDefault("SHIP_TO_NEW_ADD", "MEDICAL_INQUIRY", "Ship to New Address");
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives the short name of a method's destination kind. Both mail methods map to the single
        /// "Address" label, matching how GetMethodNewLabel groups them.
        /// </summary>
        public static string GetMethodLabel(DeliveryMethod method)
        {
            switch (method)
            {
                case DeliveryMethod.fax__v:
                    return MessageManager.getMessageCatalogWithDefault("MED_INQ_FAX", "MEDICAL_INQUIRY", "Fax");

                case DeliveryMethod.phone__v:
                    return MessageManager.getMessageCatalogWithDefault("MED_INQ_PHONE", "MEDICAL_INQUIRY", "Phone");

                case DeliveryMethod.email__v:
                    return MessageManager.getMessageCatalogWithDefault("MED_INQ_EMAIL", "MEDICAL_INQUIRY", "Email");

                case DeliveryMethod.mail__v:
                case DeliveryMethod.urgent_mail__v:
                    return MessageManager.getMessageCatalogWithDefault("MED_INQ_ADDRESS", "MEDICAL_INQUIRY", "Address");
            }
            // Any method without a case, including values added to the enum later, falls through
            // to an empty label.
            return string.Empty;
        }

        /// <summary>
        /// Address field label by API name; unknown names give an empty string, so callers should
        /// treat empty as "no label".
        /// </summary>
        public static string GetFieldLabel(string fieldName)
        {
            // The cases are built with nameof, so renaming a model property keeps the case text
            // equal to the property name. Matching is exact and case-sensitive, so "City__v" would
            // not match "city__v".
            switch (fieldName)
            {
                case nameof(MMedicalInquiry.address_line_1__v):
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MED_INQ_ADDRESS_LINE_1,
                        MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
                        MessageCatalogConstants.DEF_MED_INQ_ADDRESS_LINE_1);

                case nameof(MMedicalInquiry.address_line_2__v):
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MED_INQ_ADDRESS_LINE_2,
                        MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
                        MessageCatalogConstants.DEF_MED_INQ_ADDRESS_LINE_2);
                // City and state/province labels come from the common catalog category, while the
                // other address fields use the medical inquiry category.
                case nameof(MMedicalInquiry.city__v):
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CITY,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        MessageCatalogConstants.DEF_COMMON_CITY);

                case nameof(MMedicalInquiry.state_province__v):
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_STATE_PROVINCE,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        MessageCatalogConstants.DEF_COMMON_STATE_PROVINCE);

                case nameof(MMedicalInquiry.zip__v):
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MED_INQ_ZIP,
                        MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
                        MessageCatalogConstants.DEF_MED_INQ_ZIP);

                case nameof(MMedicalInquiry.country__v):
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MED_INQ_COUNTRY,
                        MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
                        MessageCatalogConstants.DEF_MED_INQ_COUNTRY);
            }
            // A null fieldName matches no case and also ends here, so it gives an empty label
            // rather than throwing.
            return string.Empty;
        }
    }
}
