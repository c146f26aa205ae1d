/*
 * Turns a fulfillment reply's record type developer name into a DeliveryMethod value through one
 * static helper, so callers can branch on an enum instead of comparing strings.
 */
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.ViewModel.MedicalInqFF;
using static SeltaVo.Repository.DataServiceUtils;

namespace SeltaVo.ViewModel.MedicalInqFFResponse
{
    internal class MIFRUtil
    {
        /// <summary>
        /// Maps the reply's record type to a delivery method. A null view model or reply, or an
        /// unknown type, gives none__v.
        /// </summary>
        public static DeliveryMethod GetResponseDeliveryMethodFromRecordType(VMMedicalInqFFResponse MIFResponseData)
        {
            // Response casts Model with "as", so this check also catches a view model whose model
            // is not a fulfillment reply.
            if (MIFResponseData?.Response == null)
            {
                return DeliveryMethod.none__v;
            }

            // Each constant case label maps to the enum member of the same name. For example, a
            // record type of mail__v gives DeliveryMethod.mail__v.
            switch (MIFResponseData.Response.RecordTypeDeveloperName)
            {
                case MMIFulfillmentResponse.Fields.RecordTypeDeveloperName.mail__v: return DeliveryMethod.mail__v;
                case MMIFulfillmentResponse.Fields.RecordTypeDeveloperName.fax__v: return DeliveryMethod.fax__v;
                case MMIFulfillmentResponse.Fields.RecordTypeDeveloperName.phone__v: return DeliveryMethod.phone__v;
                case MMIFulfillmentResponse.Fields.RecordTypeDeveloperName.email__v: return DeliveryMethod.email__v;
                default: return DeliveryMethod.none__v;
            }
        }
    }
}
