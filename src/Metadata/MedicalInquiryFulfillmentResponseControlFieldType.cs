/*
 * Lists the fulfillment response control fields; Unknown is the zero default.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Metadata;

public enum MedicalInquiryFulfillmentResponseControlFieldType
{
    Unknown,
    None,
    mifr_assign_to_user_field_control__v,
    mifr_delivery_method__v 
}
