/*
 * Platform values for a compliance request, carried as the upper-case EnumMember strings; IPAD, as
 * member zero, is the default value.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum MobileComplianceRequest_client_platform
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
