/*
 * Same two members and wire strings as TranspositionErrorV2_type; AMBIGUOUS is the zero, default
 * value.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum TranspositionError_type
    {
        [EnumMember(Value = "AMBIGUOUS")]
        AMBIGUOUS,
        [EnumMember(Value = "UNKNOWN_VALUE")]
        UNKNOWN_VALUE,
    }
}
