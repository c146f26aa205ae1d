/*
 * Transposition error kinds, serialized as the upper-case EnumMember strings; AMBIGUOUS is the
 * zero, default value.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum TranspositionErrorV2_type
    {
        [EnumMember(Value = "AMBIGUOUS")]
        AMBIGUOUS,
        [EnumMember(Value = "UNKNOWN_VALUE")]
        UNKNOWN_VALUE,
    }
}
