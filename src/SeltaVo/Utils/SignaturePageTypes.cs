/*
 * Member names keep their lowercase __v form, so ToString yields strings such as order__v, and
 * renaming a member changes that text.
 */
namespace SeltaVo.Utils
{
    public enum SignaturePageTypes
    {
        approved_email_consent__v,
        call_sample__v,
        call_detail__v,
        call_acknowledgement__v,
        contract__v,
        medical_inquiry__v,
        medical_event__v,
        order__v,
        sample_consent__v,
        content_acknowledgement__v
    }
}
