/*
 * Outcome of a chat response, sent as SUCCESS or FAILURE; SUCCESS is the default value.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum MobileChatResponse_status
    {
        [EnumMember(Value = "SUCCESS")]
        SUCCESS,
        [EnumMember(Value = "FAILURE")]
        FAILURE,
    }
}
