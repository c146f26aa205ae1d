/*
 * Lists the medical inquiry control fields by metadata name; Unknown, the first value, is what an
 * unset field of this type holds.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Metadata;

public enum MedicalInquiryControlFieldType
{
    Unknown,
    None,
    business_account_field_control__v,
    delivery_method_field_control__v,
    disclaimer_field_control__v,
    medical_inquiry_save__v,
    mi_assign_to_user_field_control__v,
    multiple_product_inquiries_field_control__v
}
