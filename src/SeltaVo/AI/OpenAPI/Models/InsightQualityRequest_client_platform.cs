/*
 * Platform values for an insight quality request; the EnumMember strings are what gets serialized,
 * and IPAD is the zero, default value.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum InsightQualityRequest_client_platform
    {
        [EnumMember(Value = "IPAD")]
        IPAD,
        [EnumMember(Value = "IPHONE")]
        IPHONE,
        [EnumMember(Value = "BROWSER")]
        BROWSER,
        [EnumMember(Value = "WINDOWS")]
        WINDOWS,
        [EnumMember(Value = "OTHER")]
        OTHER,
    }
}
