/*
 * Lists delivery methods; JSON serialization writes them as member names such as fax__v rather
 * than numbers.
 */
using System.Text.Json.Serialization;

namespace SeltaVo.View.MedicalInquiry;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DeliveryMethod
{
    none__v,
    mail__v,
    urgent_mail__v,
    phone__v,
    fax__v,
    email__v,
}
