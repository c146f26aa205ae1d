/*
 * Outcome reported on a compliance response; the strings SUCCESS and FAILURE map to the matching
 * members.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum MobileComplianceResponse_status
    {
        [EnumMember(Value = "SUCCESS")]
        SUCCESS,
        [EnumMember(Value = "FAILURE")]
        FAILURE,
    }
}
