/*
 * Platform values for a chat request; each EnumMember string is the exact text serialized, and
 * IPAD, as member zero, is the default value.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum AbstractChatRequest_client_platform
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
